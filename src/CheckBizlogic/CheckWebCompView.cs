/*
 * Merges DetectionContext.AddressList into Internet Explorer's Compatibility View list under HKCU
 * and writes the list back, passing when HasControl is not IS_TRUE or when the write succeeds.
 * Check reads existing entries with GetDomains, whose parser mirrors the layout that
 * GetDomainEntry and the prefix steps in Check produce, then rebuilds the whole Filter value with
 * Combine. The fixed byte arrays are set in the constructor and reused on every call.
 */
using MessageObject;
using System;
using Microsoft.Win32;
using System.Collections.Generic;
using System.Text;

namespace IPCCheckServer.CheckBizlogic
{
    /// <summary>
    /// 兼容性视图检测
    /// </summary>
    [CheckMethodAttribute(GName = CheckGroup.h系统检测, Des_CN = "兼容性视图检测", Xh = 23, AreaFlag = "zalratix")]
    public class CheckWebCompView : CheckBase
    {
        private byte[] regbinary;
        private byte[] header;
        private byte[] checksum;
        private byte[] delim_a;
        private byte[] delim_b;
        private byte[] filler;
        public override ChkMsg Check(object param)
        {
            try
            {
                if (!DetectionContext.Instance.HasControl.Equals(CheckConst.IS_TRUE))
                {
                    ChkMsg cs = new ChkMsg();
                    cs.rtnResut = true;
                    return cs;
                }
                string[] domains = GetDomains();
                List<string> list = new List<string>(domains);
                //遍历当前兼容性视图信息,加入当前检测需要的值
                foreach (string url in DetectionContext.Instance.AddressList)
                {
                    string domain = url.Replace("http://", "");
                    if (!list.Contains(domain))
                    {
                        list.Add(domain);
                    }
                }
                int dmlng = list.Count;
                byte[] dmlsts = new byte[0];
                foreach (string dm in list)
                {
                    dmlsts = Combine(dmlsts, GetDomainEntry(dm));
                }

                // Starting from header does not alter it, because Combine returns a new array; the
                // resulting 24-byte prefix is header(8), count(4), checksum(4), delim_a(4),
                // count(4), with the int count in machine byte order.
                regbinary = header;
                regbinary = Combine(regbinary, BitConverter.GetBytes(dmlng));
                regbinary = Combine(regbinary, checksum);
                //结束头
                regbinary = Combine(regbinary, delim_a);
                regbinary = Combine(regbinary, BitConverter.GetBytes(dmlng));
                //网址结束头内容
                regbinary = Combine(regbinary, dmlsts);

                // GetDomains has already created this key if it was missing, so opening it
                // writable returns a key here; any failure lands in the catch and fails the check.
                RegistryKey ret = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Internet Explorer\BrowserEmulation\ClearableListData\UserFilter", true);
                ret.SetValue("Filter", regbinary, RegistryValueKind.Binary);
                ret.Close();

                ChkMsg csOver = new ChkMsg();
                csOver.rtnResut = true;
                return csOver;
            }
            catch (Exception ex)
            {
                ChkMsg cs1 = new ChkMsg();
                cs1.rtnResut = false;
                cs1.rtnExtends = new Dictionary<string, string>() { { "ErrorDetail", "请使用兼容模式访问！" } };
                return cs1;
            }
        }

        /// <summary>
        /// 获取地址列表
        /// </summary>
        /// <returns></returns>
        private string[] GetDomains()
        {
            string[] arr = new string[0];
            RegistryKey ret = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Internet Explorer\BrowserEmulation\ClearableListData\UserFilter");
            if (ret == null)
            {
                Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Internet Explorer\BrowserEmulation\ClearableListData\UserFilter").Close();
            }
            else
            {
                ret.Close();
            }
            using (RegistryKey root = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Internet Explorer\BrowserEmulation\ClearableListData\UserFilter"))
            {
                object obj = root.GetValue("Filter");
                if (obj != null)
                {
                    byte[] filter = obj as byte[];
                    arr = GetDomains(filter);
                }
            }
            return arr;
        }

        /// <summary>
        /// 获取地址列表
        /// </summary>
        /// <param name="filter"></param>
        /// <returns></returns>
        private string[] GetDomains(byte[] filter)
        {
            List<string> list = new List<string>();
            // Entries begin after the 24-byte prefix; each is 18 bytes (delim_b 4, filler 8,
            // delim_a 4, UInt16 length 2) plus two bytes per character, so "a.com" takes 28 bytes
            // and the next entry starts 28 bytes later.
            int num = 24;
            int len = filter.Length;
            // A value shorter than 24 bytes yields an empty list; a length that runs past the end
            // makes decoding throw, which Check reports as a failure.
            while (num < len)
            {
                int strleng = BitConverter.ToUInt16(filter, num + 16);
                list.Add(Encoding.Unicode.GetString(filter, 18 + num, strleng * 2));
                num += 18 + strleng * 2;
            }
            return list.ToArray();
        }

        private byte[] Combine(byte[] a, byte[] b)
        {
            // Both inputs are copied into a fresh array, so neither argument is modified.
            byte[] c = new byte[a.Length + b.Length];
            Buffer.BlockCopy(a, 0, c, 0, a.Length);
            Buffer.BlockCopy(b, 0, c, a.Length, b.Length);
            return c;
        }

        private byte[] GetDomainEntry(string domain)
        {
            byte[] entry = new byte[0];
            // The length is the UTF-16 code-unit count, matching Encoding.Unicode's two bytes per
            // unit; GetDomains relies on this when reading the entry back.
            byte[] dmlng = BitConverter.GetBytes((UInt16)domain.Length);
            byte[] dm = Encoding.Unicode.GetBytes(domain);
            entry = Combine(entry, delim_b);
            entry = Combine(entry, filler);
            entry = Combine(entry, delim_a);
            entry = Combine(entry, dmlng);
            entry = Combine(entry, dm);
            return entry;
        }

        /// <summary>
        /// filler is taken from DateTime.Now once at construction, so every entry written by this
        /// instance carries the same timestamp.
        /// </summary>
        public CheckWebCompView()
        {
            regbinary = new byte[0];

            //header
            header = new byte[] { 0x41, 0x1f, 0x00, 0x00, 0x53, 0x08, 0xAD, 0xBA };

            //checksum
            checksum = new byte[] { 0xFF, 0xFF, 0xFF, 0xFF };

            //start delimiter
            delim_a = new byte[] { 0x01, 0x00, 0x00, 0x00 };

            //entry delimiter
            delim_b = new byte[] { 0x0C, 0x00, 0x00, 0x00 };

            //time stamp
            filler = BitConverter.GetBytes(System.DateTime.Now.ToBinary());

        }
    }
}
