/*
 * Fails on machines whose Environment.OSVersion major number is 5 and passes on any other; if
 * reading the version throws, it fails with the same Windows XP message.
 */
using MessageObject;
using System;

namespace IPCCheckServer.CheckBizlogic
{
    /// <summary>
    /// 操作系统版本检测
    /// </summary>
    [CheckMethodAttribute(GName = CheckGroup.g开标大厅配置检测, Des_CN = "操作系统版本检测", Xh = 6, AreaFlag = "OpenBid")]
    public class CheckSysVersion : CheckBase
    {
        public override ChkMsg Check(object obj)
        {
            string m_sysver = "";
            try
            {
                OperatingSystem myOS = System.Environment.OSVersion;
                // Only the major part is compared, e.g. Windows 7 reports 6.1, giving "6" and a
                // pass, while XP's 5.1 gives "5" and a fail.
                m_sysver = myOS.Version.Major.ToString();
                if (m_sysver == "" || m_sysver == "5")//如果是窗口XP，那么版本号就是5
                {
                    return new ChkMsg()
                    {
                        rtnResut = false,
                        rtnExtends = new System.Collections.Generic.Dictionary<string, string>()
                        {
                            { "ErrorDetail","当前系统为Windows XP系统，不兼容当前软件！"}
                        }
                    };
                }
                return new ChkMsg() { rtnResut = true };
            }
            catch (Exception ex)
            {
                // An exception is treated as an unsupported system and reported as a failure.
                return new ChkMsg()
                {
                    rtnResut = false,
                    rtnExtends = new System.Collections.Generic.Dictionary<string, string>()
                    {
                        { "ErrorDetail","当前系统为Windows XP系统，不兼容当前软件！"}
                    }
                };
            }
        }
    }
}
