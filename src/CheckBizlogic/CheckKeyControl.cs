/*
 * Reports whether CheckControl finds the key-reading control; the returned ChkMsg carries only
 * that pass or fail, with no message text or extra entries.
 */
using IPCCheckServer.Controls;

namespace IPCCheckServer.CheckBizlogic
{
    [CheckMethodAttribute(GName = CheckGroup.e控件检测, Des_CN = "读锁控件检测", Xh = 4, AreaFlag = "nomoralCo")]
    public class CheckKeyControl : CheckBase
    {
        public override ChkMsg Check(object param)
        {
            bool bReturn = false;
            if (IPCCheckServer.Controls.CheckControl.Instance.CheckKeyObj())
            {
                bReturn = true;
            }
            else
            {
                bReturn = false;
            }
            string ver = IPCCheckServer.Controls.CheckControl.Instance.GetKeyObjVersion();

            var chkMsg = new ChkMsg();
            chkMsg.rtnResut = bReturn;
            return chkMsg;
        }
    }
}
