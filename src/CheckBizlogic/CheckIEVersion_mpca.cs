/*
 * Reports the major version of the browser engine behind the WebBrowser control. Below version 11,
 * it also tests whether an MPCEA document-compatibility registry key exists under the local
 * machine or the current user. Every path, including the catch, returns rtnResut = true. A result
 * differs only by carrying a "详细信息" entry with the version, which happens when the version is
 * under 11 and neither key is found.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using MessageObject;

namespace IPCCheckServer.CheckBizlogic
{
    /// <summary>
    /// 检查IE浏览器版本及兼容性配置
    /// </summary>
    [CheckMethodAttribute(GName = CheckGroup.f手机证书检测, Des_CN = "当前IE版本检测", Xh = 75, AreaFlag= "MobileCert")]
    public class CheckIEVersion_mpca : CheckBase
    {
        public override ChkMsg Check(object obj)
        {
            try
            {
                // A WebBrowser control is created just to read the version.
                WebBrowser browser = new WebBrowser();
                int i_ie_version = browser.Version.Major; //IE当前大版本
                browser.Dispose();

                #region MPCA双核版本配置
                // For example, version 9 with neither key present returns the detail "当前IE版本：9",
                // while version 11 or higher skips the registry test.
                if (i_ie_version < 11)
                {
                    //检测注册表项是否存在
                    String registeryPath = @"Software\Microsoft\Internet Explorer\Document Compatibility\MPCEA";
                    var machineKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(registeryPath);
                    var userKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(registeryPath);
                    // The keys are opened only to test whether they exist, so each is closed at
                    // once; the null tests below still work on the closed references.
                    machineKey?.Close();
                    userKey?.Close();
                    if (machineKey == null && userKey == null)
                    {
                        ChkMsg chkerr = new ChkMsg();
                        chkerr.rtnResut = true;
                        chkerr.rtnExtends = new Dictionary<string, string>() { { "详细信息", "当前IE版本：" + i_ie_version } };
                        return chkerr;
                    }
                }
                #endregion

                ChkMsg chksuccess = new ChkMsg();
                chksuccess.rtnResut = true;
                return chksuccess;
            }
            catch (Exception)
            {
                ChkMsg chkerr = new ChkMsg();
                chkerr.rtnResut = true;
                return chkerr;
            }
        }
    }
}
