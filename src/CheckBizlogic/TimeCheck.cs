/*
 * Calls TimeHelper.SetDateTimeFormat during the check itself and passes exactly when it returns
 * true; there is no Repair override here.
 */
using IPCCheckServer.Bizlogic;
using MessageObject;
using MessageObject.Bizlogic;

namespace IPCCheckServer.CheckBizlogic
{
    [CheckMethod(GName = CheckGroup.h系统检测, Des_CN = "计算机时间格式检测", Xh = 3, AreaFlag = "nomoralsys")]

    public class TimeCheck : CheckBase
    {
        public override ChkMsg Check(object param)
        {
            if (TimeHelper.SetDateTimeFormat())
            {
                return new ChkMsg { rtnResut = true };
            }
            return new ChkMsg { rtnResut = false };
        }
    }
}
