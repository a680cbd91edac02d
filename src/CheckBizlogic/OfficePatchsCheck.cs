/*
 * Reports whether SysUtils finds the Office patch. On repair it runs the installer named by
 * OfficeRepair_rar with its command string and returns exactly the success flag from
 * SysUtils.InstallProcess.
 */
using IPCCheckServer.Bizlogic;
using MessageObject.Helpers;

namespace IPCCheckServer.CheckBizlogic
{
    public class OfficePatchsCheck : CheckBase
    {
        public override ChkMsg Check(object state)
        {
            // The check passes only when SysUtils.IsOfficePatch returns true.
            return new ChkMsg { rtnResut = SysUtils.IsOfficePatch() };
        }
        public override ChkMsg Repair(object state)
        {
            if (SysUtils.InstallProcess(EncodedString.EncodedStringHelper.OfficeRepair_rar, EncodedString.EncodedStringHelper.CommandOfficeRepair_rar))
            {
                return new ChkMsg { rtnResut = true };
            }
            return new ChkMsg { rtnResut = false };
        }
    }
}
