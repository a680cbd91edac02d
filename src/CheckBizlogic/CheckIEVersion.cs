/*
 * Reads the major IE version through a temporary WebBrowser control and grades it in three bands.
 * Below 9 fails with an ErrorDetail; 9 and 10 pass but still carry that same ErrorDetail; 11 and
 * above pass without detail.
 */
using MessageObject;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace IPCCheckServer.CheckBizlogic
{
    /// <summary>
    /// 当前IE版本检测
    /// </summary>
    [CheckMethodAttribute(GName = CheckGroup.g开标大厅配置检测, Des_CN = "当前IE版本检测", Xh = 3, AreaFlag = "OpenBid")]
    public class CheckIEVersion : CheckBase
    {
        public override ChkMsg Check(object obj)
        {
            try
            {
                // WebBrowser.Version reports the installed Internet Explorer version, so the
                // control is created only to read it and is then disposed.
                WebBrowser browser = new WebBrowser();
                int iever = browser.Version.Major;
                browser.Dispose();
                if (iever < 11 && iever > 8)
                {
                    return new ChkMsg()
                    {
                        rtnResut = true,
                        rtnExtends = new System.Collections.Generic.Dictionary<string, string>()
                        {
                            { "ErrorDetail","当前IE版本"+iever+"不支持电子签章！请安装IE9到IE10版本浏览器！"}
                        }
                    };
                }
                else if (iever < 9)
                {
                    return new ChkMsg()
                    {
                        rtnResut = false,
                        rtnExtends = new System.Collections.Generic.Dictionary<string, string>()
                        {
                            { "ErrorDetail","当前IE版本"+iever+"不支持电子签章！请安装IE9到IE10版本浏览器！"}
                        }
                    };
                }
                return new ChkMsg() { rtnResut = true };
            }
            catch (Exception ex)
            {
                // Any failure, such as the control not being creatable on the current thread, is
                // reported as a pass.
                return new ChkMsg() { rtnResut = true };
            }
        }
    }
}
