/*
 * Reads the Enabled value of the FIPS algorithm policy key under HKLM and passes unless it equals
 * EncodedStringHelper.no; Repair writes 0 into that value.
 */
using EncodedString;
using IPCCheckServer.Bizlogic;
using Microsoft.Win32;

namespace IPCCheckServer.CheckBizlogic
{
    [CheckMethod(GName = CheckGroup.h系统检测, Des_CN = "FIP验证的加解密算法检测", Xh = 19, AreaFlag = "nomoralsys")]

    public class FIPSCheck : CheckBase
    {
        public override ChkMsg Check(object state)
        {
            // Opened writable and created when absent, so once Check has run the key exists for
            // Repair, which opens it and uses it straight away.
            RegistryKey rgk = Registry.LocalMachine.OpenSubKey(EncodedString.EncodedStringHelper.SYSTEM_FIPSALGORITHMPOLICY, true);
            if (rgk == null)
                rgk = Registry.LocalMachine.CreateSubKey(EncodedString.EncodedStringHelper.SYSTEM_FIPSALGORITHMPOLICY);
            object obj = rgk.GetValue(EncodedString.EncodedStringHelper.Enabled);
            rgk.Close();
            // Only a stored value equal to EncodedStringHelper.no fails the check; any other value,
            // or none, passes.
            if (obj != null && obj.ToString() == EncodedStringHelper.no)
                return new ChkMsg { rtnResut = false };
            return new ChkMsg { rtnResut = true };
        }
        public override ChkMsg Repair(object state)
        {
            RegistryKey rgk = Registry.LocalMachine.OpenSubKey(EncodedString.EncodedStringHelper.SYSTEM_FIPSALGORITHMPOLICY, true);
            // SetValue stores an int as a REG_DWORD, so this writes DWORD 0.
            rgk.SetValue(EncodedString.EncodedStringHelper.Enabled, 0);
            rgk.Close();
            return new ChkMsg { rtnResut = true };
        }
    }
}
