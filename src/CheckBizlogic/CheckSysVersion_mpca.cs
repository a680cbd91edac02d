/*
 * Reads the operating system major version from Environment.OSVersion and flags major version 6 by
 * attaching a "详细信息" mismatch entry; other versions return a bare result, and rtnResut is true on
 * every path.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using MessageObject;

namespace IPCCheckServer.CheckBizlogic
{
    /// <summary>
    /// 检查操作系统版本
    /// </summary>
    [CheckMethodAttribute(GName = CheckGroup.f手机证书检测, Des_CN = "操作系统版本检测", Xh = 76, AreaFlag = "MobileCert")]
    public class CheckSysVersion_mpca : CheckBase
    {
        public override ChkMsg Check(object obj)
        {
            string sys_ver = "";
            try
            {
                OperatingSystem os = System.Environment.OSVersion;
                sys_ver = os.Version.Major.ToString(); //系统当前大版本
                // For example, a major version of 10 becomes "10" and skips this branch.
                if (sys_ver == "" || sys_ver == "6")
                {
                    ChkMsg chkerr = new ChkMsg();
                    chkerr.rtnResut = true;
                    chkerr.rtnExtends = new Dictionary<string, string>() { { "详细信息", "操作系统版本不匹配！" } };
                    return chkerr;
                }

                ChkMsg chksuccess = new ChkMsg();
                chksuccess.rtnResut = true;
                return chksuccess;
            }
            catch (Exception)
            {
                // Any exception while reading the version is reported the same way as version 6,
                // with the mismatch detail.
                ChkMsg chkerr = new ChkMsg();
                chkerr.rtnResut = true;
                chkerr.rtnExtends = new Dictionary<string, string>() { { "详细信息", "操作系统版本不匹配！" } };
                return chkerr;
            }
        }
    }

}
