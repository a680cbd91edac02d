/*
 * Compares local time with an SNTP reply from DetectionContext.NtpServer and fails when the two
 * differ by 5 minutes or more. Check first requires the culture's long date string to contain 年;
 * GetNTPTime then sends one 48-byte UDP request and converts the reply's transmit timestamp to
 * local time. Timeouts, bad addresses and malformed replies throw, and Check reports them as a
 * pass.
 */
using MessageObject;
using System;
using System.Net;
using System.Net.Sockets;

namespace IPCCheckServer.CheckBizlogic
{
    /// <summary>
    /// 计算机时间校验
    /// </summary>
    [CheckMethodAttribute(GName = CheckGroup.h系统检测, Des_CN = "计算机时间校验", Xh = 26)]
    public class CheckTimeEnvironment : CheckBase
    {
        public override ChkMsg Check(object param)
        {
            try
            {
                string dateStr = DateTime.Now.ToLongDateString();
                // ToLongDateString follows the current culture, so a locale whose long date
                // pattern lacks 年 fails here before any network call.
                if (!dateStr.Contains("年"))
                {
                    return new ChkMsg()
                    {
                        rtnResut = false,
                        rtnExtends = new System.Collections.Generic.Dictionary<string, string>()
                        {
                            { "ErrorDetail","系统时间不一致，请同步电脑时间！"}
                        }
                    };
                }
                DateTime localTime = DateTime.Now;
                DateTime ntpDateTime = GetNTPTime(DetectionContext.Instance.NtpServer, 123); //授时服务器的IP地址，见配置 NtpServer
                // The absolute gap is rounded to whole minutes, e.g. local 10:04:20 against NTP
                // 10:02:00 gives 2.33, so 2 and a pass; 10:07:00 gives 5 and a fail.
                int minutes = Convert.ToInt32(Math.Abs((localTime - ntpDateTime).TotalMinutes));

                DateTime dateMinTime = Convert.ToDateTime("1900-01-01 00:00:00");
                int result = DateTime.Compare(ntpDateTime, dateMinTime);   
                // result != 1 also passes when the NTP time is not later than 1900-01-01.
                if ((minutes >= 0 && minutes < 5) || result != 1)//时间误差5分钟视为未篡改
                {
                    return new ChkMsg() { rtnResut = true };
                }
                else
                {
                    return new ChkMsg()
                    {
                        rtnResut = false,
                        rtnExtends = new System.Collections.Generic.Dictionary<string, string>()
                        {
                            { "ErrorDetail","系统时间不一致，请同步电脑时间！时间误差为"+minutes+"分钟。"}
                        }
                    };
                }
            }
            catch (Exception ex)
            {
                return new ChkMsg() { rtnResut = true };
            }
        }
        private DateTime GetNTPTime(string address, int port)
        {
            IPAddress ip = IPAddress.Parse(address);
            IPEndPoint ntpServerIP = new IPEndPoint(ip, port);
            byte[] ntpServerResposneBytes = new byte[48];
            // 0x1B sets leap indicator 0, version 3 and mode 3 (client) in the first byte; the
            // rest of the 48-byte request stays zero, and the reply must carry mode 4 (server) in
            // its low three bits.
            ntpServerResposneBytes[0] = 0x1B;
            using (UdpClient udpClient = new UdpClient())
            {
                udpClient.Client.ReceiveTimeout = 3000;
                udpClient.Connect(ntpServerIP);
                udpClient.Send(ntpServerResposneBytes, ntpServerResposneBytes.Length);
                ntpServerResposneBytes = udpClient.Receive(ref ntpServerIP);
            }
            if (ntpServerResposneBytes.Length < 48 || (ntpServerResposneBytes[0] & 0x7) != 0x04)
            {
                throw new Exception("ntp服务器返回的不是标准NTP数据包." + address);
            }
            ulong intpart = 0;
            ulong fractpart = 0;
            // Bytes 32–39 are the transmit timestamp: big-endian seconds since 1900-01-01,
            // followed by a 32-bit fraction, e.g. a fraction of 0x80000000 adds 500 ms.
            for (int i = 0; i <= 3; i++)
            {
                intpart = 256 * intpart + ntpServerResposneBytes[32 + i];  //秒
            }
            for (int i = 4; i <= 7; i++)
            {
                fractpart = 256 * fractpart + ntpServerResposneBytes[32 + i];
            }
            ulong milliseconds = intpart * 1000 + (fractpart * 1000) / 0x100000000L;
            TimeSpan ts = TimeSpan.FromMilliseconds(milliseconds);
            // Adding the current UTC offset turns the UTC result into local time so it can be
            // compared with DateTime.Now; at UTC+8 this adds 8 hours.
            TimeSpan offset = TimeSpan.FromTicks(TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now).Ticks);
            DateTime dt = new DateTime(1900, 1, 1) + ts + offset; 
            return dt;
        }
    }
}
