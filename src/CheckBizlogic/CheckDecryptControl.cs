/*
 * Checks the encryption control: the check passes only if CheckControl finds the control and, when
 * a BSDecrypt target is configured, the installed version string equals that target.
 */
using System;
using IPCCheckServer.Controls;

namespace IPCCheckServer.CheckBizlogic
{
    [CheckMethodAttribute(GName = CheckGroup.e控件检测, Des_CN = "加密控件检测", Xh = 3, AreaFlag = "nomoralCo")]
    public class CheckDecryptControl : CheckBase
    {
        public override ChkMsg Check(object param)
        {
            bool bReturn = false;
            if (IPCCheckServer.Controls.CheckControl.Instance.CheckDecryptObj())
            {
                bReturn = true;
            }
            else
            {
                bReturn = false;
            }
            string ver = IPCCheckServer.Controls.CheckControl.Instance.GetDecryptObjVersion();

            string target = MessageObject.DetectionContext.Instance.Controls["BSDecrypt"];

            // An empty target skips the version test; otherwise any difference fails the check,
            // e.g. "1.2" against a target of "1.2.0".
            if (target != "")
            {
                if (ver.CompareTo(target) != 0)
                {
                    bReturn = false;
                }
            }

            var chkMsg = new ChkMsg();
            chkMsg.rtnResut = bReturn;
            return chkMsg;
        }
    }
}
