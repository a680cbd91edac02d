/*
 * Passes when the CA instance for the configured CAType reports a device number that is neither
 * null nor empty.
 */
using EpointCaDotNet;
using MessageObject;
using System;

namespace IPCCheckServer.CheckBizlogic
{
    [CheckMethodAttribute(GName = CheckGroup.b证书检测, Des_CN = "硬件介质号检测", Xh = 8, AreaFlag = "nomoralCA")]
    public class CheckDeviceNum : CheckBase
    {
        public override ChkMsg Check(object param)
        {

            string sType = DetectionContext.Instance.CAType;
            CABase cbase = EPointCA.GetCAInstance(Convert.ToInt32(sType));
            string value = "";
            // When the CAType control name contains TBFILE in any letter case, the number is read
            // with the license key; other CA types read it without one.
            if (DetectionContext.Instance.Controls["CAType"].ToUpper().Contains("TBFILE"))
            {
                value = cbase.GetDeviceNumWithLic(DetectionContext.Instance.LicenseKey.ToString());
            }
            else
            {
                value = cbase.GetDeviceNum();
            }

            if (value == "" || value == null)
            {
                return new ChkMsg { rtnResut = false };
            }
            else
            {
                ChkMsg rtnMsg = new ChkMsg();
                rtnMsg.rtnResut = true;
                return rtnMsg;
            }
        }
    }
}
