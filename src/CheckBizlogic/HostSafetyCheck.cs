using System;
using System.IO;
using System.Linq;
using Microsoft.Win32;

namespace IPCCheckServer.CheckBizlogic
{
    /// <summary>远程控制: remote desktop connections are denied (fDenyTSConnections = 1).</summary>
    public class RemoteControlCheck : CheckBase
    {
        public override ChkMsg Check(object param)
        {
            object deny = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Control\Terminal Server", "fDenyTSConnections", null);
            return new ChkMsg { rtnResut = 1.Equals(deny) };
        }
    }

    /// <summary>自动播放: AutoRun is off for all drive types (NoDriveTypeAutoRun = 0xFF).</summary>
    public class AutoRunCheck : CheckBase
    {
        public override ChkMsg Check(object param)
        {
            object noAutoRun = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\Policies\Explorer", "NoDriveTypeAutoRun", null);
            return new ChkMsg { rtnResut = 0xFF.Equals(noAutoRun) };
        }
    }

    /// <summary>光驱: an optical drive is present.</summary>
    public class CDRomCheck : CheckBase
    {
        public override ChkMsg Check(object param)
        {
            return new ChkMsg { rtnResut = DriveInfo.GetDrives().Any(d => d.DriveType == DriveType.CDRom) };
        }
    }

    /// <summary>USB存储: USB storage is not disabled (USBSTOR Start is not 4).</summary>
    public class UsbReadCheck : CheckBase
    {
        public override ChkMsg Check(object param)
        {
            object start = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services\USBSTOR", "Start", null);
            return new ChkMsg { rtnResut = !4.Equals(start) };
        }
    }
}
