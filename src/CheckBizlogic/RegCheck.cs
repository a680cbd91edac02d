/*
 * Passes when RegHelper reports the registry is not locked; the result is the negation of
 * regIslocked.
 */
using IPCCheckServer.Bizlogic;
using MessageObject;
using MessageObject.Bizlogic;

namespace IPCCheckServer.CheckBizlogic
{
    [CheckMethod(GName = CheckGroup.h系统检测, Des_CN = "解除注册表锁定", Xh = 1, AreaFlag = "nomoralsys")]

    public class RegCheck : CheckBase
    {
        public override ChkMsg Check(object param)
        {
            bool rz = !RegHelper.regIslocked();
            return new ChkMsg { rtnResut = rz };
        }
    }
}
