/*
 * Checks HKLM for driver registry keys when DetectionContext.HasControl equals CheckConst.IS_TRUE;
 * otherwise it passes without reading the registry. The check passes if at least one of four keys
 * exists and fails only when all are absent.
 */
using MessageObject;
using Microsoft.Win32;

namespace IPCCheckServer.CheckBizlogic
{
    /// <summary>
    /// 视频播放控件检测
    /// </summary>
    [CheckMethodAttribute(GName = CheckGroup.e控件检测, Des_CN = "视频播放控件检测", Xh = 67, AreaFlag = "zalratix")]
    public class CheckEpdriver : CheckBase
    {
        public override ChkMsg Check(object obj)
        {

            if (!DetectionContext.Instance.HasControl.Equals(CheckConst.IS_TRUE))
            {
                ChkMsg cs = new ChkMsg();
                cs.rtnResut = true;
                return cs;
            }

            // Each name is probed both under WOW6432Node, where 32-bit programs register on 64-bit
            // Windows, and directly under SOFTWARE.
            string keyName1 = @"SOFTWARE\WOW6432Node\Epdriver";
            string keyName2 = @"SOFTWARE\Epdriver";
            string keyName3 = @"SOFTWARE\WOW6432Node\Epglb";
            string keyName4 = @"SOFTWARE\Epglb";

            var result1 = Registry.LocalMachine.OpenSubKey(keyName1);
            var result2 = Registry.LocalMachine.OpenSubKey(keyName2);
            var result3 = Registry.LocalMachine.OpenSubKey(keyName3);
            var result4 = Registry.LocalMachine.OpenSubKey(keyName4);

            if (result1 == null && result2 == null && result3 == null && result4 == null)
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
