/*
 * Decides whether leftover certificates need clearing, and clears them on repair. Check passes at
 * once when CheckCommon reports no IE certificates. Otherwise DetectionContext.SpecialCerts
 * chooses the flag given to CheckCommon.HasCertRest: yes passes outright, no passes false, and any
 * other value reads the certificate DN through EPointCA to decide. A failing result carries a curl
 * entry in rtnExtends. Repair calls CheckCommon.ClearCert and reports success.
 */
using EncodedString;
using EpointCaDotNet;
using IPCCheckServer.Bizlogic;
using MessageObject;
using MessageObject.Bizlogic;
using System;
using System.Collections.Generic;

namespace IPCCheckServer.CheckBizlogic
{
    [CheckMethod(GName = CheckGroup.a建议修复项, Des_CN = "证书残留检测", Xh = 5)]

    public class ClearCert : CheckBase
    {
        public override ChkMsg Check(object state)
        {
            if (CheckCommon.GetIECertCount() == 0)
            {
                return new ChkMsg { rtnResut = true };
            }

            bool istrue = true;

            if (DetectionContext.Instance.SpecialCerts == EncodedStringHelper.yes)
            {
                return new ChkMsg { rtnResut = true };
            }
            else if (DetectionContext.Instance.SpecialCerts == EncodedStringHelper.no)
            {
                istrue = false;
            }
            else
            {
                var CertStr = "";

                // The CA must be initialised and a certificate opened before GetCertDN; if either
                // call returns anything but 1, CertStr stays empty and the check passes below.
                if (EPointCA.CAInit(int.Parse(DetectionContext.Instance.CAType)) == 1)
                {
                    if (EPointCA.EpCertInit(0, "", "") == 1)
                    {
                        CertStr = EPointCA.GetCertDN(EncodedStringHelper.szDN);
                    }
                }
                // Reached whether or not the init calls succeeded.
                EPointCA.EpCAClose();
                if (CertStr == "")
                {
                    return new ChkMsg { rtnResut = true };
                }
                else if (CertStr.Contains(EncodedStringHelper.land))
                {
                    return new ChkMsg { rtnResut = true };
                }
                else
                {
                    // A DN holding the unland marker gives true here; one with neither marker
                    // gives false.
                    istrue = CertStr.Contains(EncodedStringHelper.unland);
                }
            }

            // A false return from HasCertRest fails the check and adds the curl entry for the
            // caller.
            if (!CheckCommon.HasCertRest(istrue))
            {
                return new ChkMsg
                {
                    rtnResut = false,
                    rtnExtends = new Dictionary<string, string>
                        {
                            {
                            EncodedStringHelper.curl,EncodedStringHelper.curl_v
                            }
                        }
                };
            }
            return new ChkMsg { rtnResut = true };
        }
        public override ChkMsg Repair(object state)
        {
            CheckCommon.ClearCert();
            return new ChkMsg { rtnResut = true };
        }
    }
}
