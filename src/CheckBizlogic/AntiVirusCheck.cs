using System;
using System.Management;

namespace IPCCheckServer.CheckBizlogic
{
    /// <summary>
    /// The antivirus products that Windows' security center lists (WMI root\SecurityCenter2,
    /// AntiVirusProduct), each with its productState: bit 0x1000 is real-time protection on, bit
    /// 0x10 is definitions out of date.
    /// </summary>
    public abstract class AntiVirusCheck : CheckBase
    {
        protected abstract bool Passes(int productState);

        public override ChkMsg Check(object param)
        {
            ManagementObjectSearcher searcher = new ManagementObjectSearcher(@"root\SecurityCenter2", "SELECT * FROM AntiVirusProduct");
            foreach (ManagementObject product in searcher.Get())
            {
                if (Passes(Convert.ToInt32(product["productState"])))
                {
                    return new ChkMsg { rtnResut = true };
                }
            }
            return new ChkMsg { rtnResut = false };
        }
    }

    /// <summary>杀毒软件是否已安装：至少一个杀毒软件</summary>
    public class AntiVirusInstall : AntiVirusCheck
    {
        protected override bool Passes(int productState)
        {
            return true;
        }
    }

    /// <summary>杀毒软件实时保护是否已开启</summary>
    public class AntiVirusRealTime : AntiVirusCheck
    {
        protected override bool Passes(int productState)
        {
            return (productState & 0x1000) != 0;
        }
    }

    /// <summary>杀毒软件病毒库是否在有效期</summary>
    public class AntiVirusLatest : AntiVirusCheck
    {
        protected override bool Passes(int productState)
        {
            return (productState & 0x10) == 0;
        }
    }
}
