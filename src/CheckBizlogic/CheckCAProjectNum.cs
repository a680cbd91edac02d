/*
 * Certificate check that gets a CA helper for the type configured in DetectionContext, reads its
 * certificate state, and fails on one of two conditions. CheckCert is called before Repair4D2(2),
 * but the Repair4D2 result is tested first, so it wins over a bad certificate state; every other
 * outcome passes.
 */
namespace IPCCheckServer.CheckBizlogic
{
    using EpointCaDotNet;
    using MessageObject;
    using System;
    using System.Collections.Generic;

    [CheckMethodAttribute(GName=CheckGroup.b证书检测, Des_CN="本系统锁检测", Xh=25)]
    public class CheckCAProjectNum : CheckBase
    {
        public override ChkMsg Check(object param)
        {
            string cAType = DetectionContext.Instance.CAType;
            // Convert.ToInt32 throws on a non-numeric CAType, and nothing here catches it, so the
            // exception reaches the caller.
            CABase cAInstance = EPointCA.GetCAInstance(Convert.ToInt32(cAType));
            string certState = cAInstance.CheckCert();
            if (cAInstance.Repair4D2(2) == 1)
            {
                return new ChkMsg { 
                    rtnResut = false,
                    rtnExtends = new Dictionary<string, string> { { 
                        "ErrorDetail", "请检查电子印章驱动是否安装或是否机器正版授权位数发生改变，若改变请联系CA供应商！"
                     } }
                };
            }
            if (certState.Equals("1"))
            {
                return new ChkMsg { 
                    rtnResut = false,
                    rtnExtends = new Dictionary<string, string> { { 
                        "ErrorDetail", "CA证书不可用或被吊销！"
                     } }
                };
            }
            // The "-17" and "-419" branches return the same pass as the final fallback.
            if (certState.Equals("-17"))
            {
                return new ChkMsg { rtnResut = true };
            }
            if (certState.Equals("-419"))
            {
                return new ChkMsg { rtnResut = true };
            }
            return new ChkMsg { rtnResut = true };
        }
    }
}
