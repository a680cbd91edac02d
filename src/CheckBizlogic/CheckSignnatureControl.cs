/*
 * Reports whether CheckControl finds the signature control, and attaches the control's version
 * text to rtnExtends on both a pass and a fail.
 */
using System.Collections.Generic;
using IPCCheckServer.Controls;

namespace IPCCheckServer.CheckBizlogic
{
    [CheckMethodAttribute(GName = CheckGroup.e控件检测, Des_CN = "签章控件检测", Xh = 2, AreaFlag = "nomoralCo")]

    public class CheckSignnatureControl : CheckBase
    {
        public override ChkMsg Check(object param)
        {
            bool bReturn = false;
            if (IPCCheckServer.Controls.CheckControl.Instance.CheckSignature())
            {
                bReturn = true;
            }
            else
            {
                bReturn = false;
            }
            string ver = IPCCheckServer.Controls.CheckControl.Instance.GetSignatureVersion();

            var chkMsg = new ChkMsg();
            chkMsg.rtnResut = bReturn;
            // This is set on both outcomes, so a caller that shows the reason can report the
            // installed version even when the check passes.
            chkMsg.rtnExtends = new Dictionary<string, string>() { { "崩溃原因", "当前核心组件的版本为" + ver } };
            return chkMsg;
        }
    }
}
