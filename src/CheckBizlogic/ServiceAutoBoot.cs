/*
 * Checks and repairs a Windows service's start mode through its key under
 * HKLM\SYSTEM\CurrentControlSet\Services. Check reads Start and passes only when it equals 2.
 * Repair writes 2 as a DWORD and then starts the service. Both methods take the name from the
 * virtual ServiceName, so the subclass reuses them and only swaps in the name it reads from the
 * settings.
 */
using IPCCheckServer.Bizlogic;
using MessageObject;
using Microsoft.Win32;

namespace IPCCheckServer.CheckBizlogic
{
    /// <summary>
    /// CA服务是否自启动: the service that CheckPaintService watches has start mode automatic (Start
    /// = 2 under HKLM\SYSTEM\CurrentControlSet\Services). Repair sets it and starts the service.
    /// </summary>
    public class CAServiceAutoBoot : CheckBase
    {
        private const int AUTO_START = 2;

        protected virtual string ServiceName
        {
            get { return "CaOCX Helper Service"; }
        }

        private RegistryKey OpenService(bool writable)
        {
            return Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\" + ServiceName, writable);
        }

        public override ChkMsg Check(object param)
        {
            using (RegistryKey service = OpenService(false))
            {
                // A missing service key fails the check. int.Equals on the boxed value matches
                // only an int 2, so a string value "2" would not pass.
                bool auto = service != null && AUTO_START.Equals(service.GetValue("Start"));
                return new ChkMsg { rtnResut = auto };
            }
        }

        public override ChkMsg Repair(object param)
        {
            using (RegistryKey service = OpenService(true))
            {
                if (service == null)
                {
                    return new ChkMsg { rtnResut = false, rtnMsg = "服务不存在：" + ServiceName };
                }
                service.SetValue("Start", AUTO_START, RegistryValueKind.DWord);
            }
            // The result tells only whether the service started; the Start value just written is
            // not read back.
            return new ChkMsg { rtnResut = SysUtils.StartService(ServiceName) };
        }
    }

    /// <summary>CA狗服务是否自启动: the same, for the key's service named by Controls["CA狗服务"].</summary>
    public class CADogServiceAutoBoot : CAServiceAutoBoot
    {
        protected override string ServiceName
        {
            get { return DetectionContext.Instance.Controls["CA狗服务"]; }
        }
    }
}
