/*
 * Checks the root certificates for the configured CA type, but only when its CA instance asks for
 * a root check; otherwise the check passes. RootCA is read as a comma-separated list, and at most
 * the first two names are tested.
 */
using EpointCaDotNet;
using IPCCheckServer.Controls;
using MessageObject;
using System;
using System.Collections.Generic;

namespace IPCCheckServer.CheckBizlogic
{
    [CheckMethodAttribute(GName = CheckGroup.b证书检测, Des_CN = "根证书检测", Xh = 1, AreaFlag = "nomoralCA")]
    public class CheckRootControl : CheckBase
    {
        public override ChkMsg Check(object param)
        {
            string sType = DetectionContext.Instance.CAType;
            CABase cbase = EPointCA.GetCAInstance(Convert.ToInt32(sType));
            if (!cbase.NeedRootCheck())
            {
                ChkMsg msg = new ChkMsg();
                msg.rtnResut = true;
                return msg;
            }


            string roots = DetectionContext.Instance.RootCA;
            // Split always returns at least one element, so rootNames[0] exists even when RootCA
            // is empty; for "A,B,C", A and then B are tested and C is ignored.
            string[] rootNames = roots.Split(',');
            if (!IPCCheckServer.Controls.CheckControl.Instance.CheckRoot(rootNames[0]))
            {
                // A failure names the missing root, followed by a comma, under the 崩溃原因 key, and
                // the second name is then not tested.
                return new ChkMsg()
                {
                    rtnResut = false,
                    rtnExtends = new Dictionary<string, string>() { { "崩溃原因", rootNames[0] + "," } }
                };
            }
            if (rootNames.Length > 1)
            {
                if (!IPCCheckServer.Controls.CheckControl.Instance.CheckRoot(rootNames[1]))
                {
                    return new ChkMsg()
                    {
                        rtnResut = false,
                        rtnExtends = new Dictionary<string, string>() { { "崩溃原因", rootNames[1] + "," } }
                    };
                }
            }
            return new ChkMsg()
            {
                rtnResut = true
            };
        }
    }
}
