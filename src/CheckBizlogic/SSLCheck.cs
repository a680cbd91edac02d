/*
 * Clears iWebOA files and then the SSL cache, and passes in every case. Exceptions from the file
 * clearing are swallowed, and both branches after clearSslCatch return true.
 */
using IPCCheckServer.Bizlogic;
using MessageObject;
using MessageObject.Bizlogic;
using System;

namespace IPCCheckServer.CheckBizlogic
{
    [CheckMethod(GName = CheckGroup.h系统检测, Des_CN = "清除SSL缓存", Xh = 2, AreaFlag = "nomoralsys")]

    public class SSLCheck : CheckBase
    {
        public override ChkMsg Check(object param)
        {
            try
            {
                CheckCommon.CleariWebOAFile(null);
            }
            catch (Exception)
            {

            }
            // Called for its effect; its return value does not change the result.
            if (SSLHelper.Instance.clearSslCatch())
            {
                return new ChkMsg { rtnResut = true };
            }

            return new ChkMsg { rtnResut = true };
        }
    }
}
