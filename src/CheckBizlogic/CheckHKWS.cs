/*
 * Passes straight away unless DetectionContext.HasControl equals CheckConst.IS_TRUE; after that it
 * fails only if the WebComps key is missing from both the WOW6432Node and the native SOFTWARE
 * branch of HKLM.
 */
using MessageObject;
using Microsoft.Win32;

namespace IPCCheckServer.CheckBizlogic
{
    /// <summary>
    /// 网页视频控件检测
    /// </summary>
    [CheckMethodAttribute(GName = CheckGroup.e控件检测, Des_CN = "网页视频控件检测", Xh = 66, AreaFlag = "zalratix")]
    public class CheckHKWS : CheckBase
    {
        public override ChkMsg Check(object obj)
        {

            if (!DetectionContext.Instance.HasControl.Equals(CheckConst.IS_TRUE))
            {
                ChkMsg cs = new ChkMsg();
                cs.rtnResut = true;
                return cs;
            }

            // WOW6432Node holds keys written by 32-bit installers on 64-bit Windows, so both
            // locations are checked to cover either bitness.
            string keyName1 = @"SOFTWARE\WOW6432Node\Webs\WebComps";
            string keyName2 = @"SOFTWARE\Webs\WebComps";

            var result1 = Registry.LocalMachine.OpenSubKey(keyName1);
            var result2 = Registry.LocalMachine.OpenSubKey(keyName2);

            if (result1 == null && result2 == null)
            {
                return new ChkMsg()
                {
                    rtnResut = false
                };
            }

            return new ChkMsg()
            {
                rtnResut = true
            };
        }

    }
}
