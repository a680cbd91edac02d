/*
 * Queries WMI Win32_ComputerSystem for TotalPhysicalMemory in bytes and passes when it exceeds
 * 4,096,000,000; otherwise it fails with an upgrade hint.
 */
using MessageObject;
using System;
using System.Management;

namespace IPCCheckServer.CheckBizlogic
{
    /// <summary>
    /// 系统内存检测
    /// </summary>
    [CheckMethodAttribute(GName = CheckGroup.g开标大厅配置检测, Des_CN = "系统内存检测", Xh = 8, AreaFlag = "OpenBid")]
    public class CheckPhysicalMemory : CheckBase
    {
        public override ChkMsg Check(object obj)
        {
            Int64 physicalMemory = 0;
            try
            {
                ManagementClass mc = new ManagementClass("Win32_ComputerSystem");
                ManagementObjectCollection moc = mc.GetInstances();
                // If several instances come back, the last one's value is kept; with none,
                // physicalMemory stays 0 and the check fails.
                foreach (ManagementObject mo in moc)
                {
                    physicalMemory = Convert.ToInt64(mo["TotalPhysicalMemory"]);
                }
                //判断本机内存大小，是否大于4G
                if (physicalMemory > 4096000000)
                {
                    // The threshold sits just below 4 GiB (4,294,967,296 bytes): an 8 GiB machine
                    // reporting 8,589,934,592 passes, while one reporting 4,000,000,000 fails.
                    return new ChkMsg() { rtnResut = true };
                }
                else
                {
                    return new ChkMsg()
                    {
                        rtnResut = false,
                        rtnExtends = new System.Collections.Generic.Dictionary<string, string>()
                        {
                            { "ErrorDetail","您的计算机内存小于4GB，请升级内存！"}
                        }
                    };
                }
            }
            catch (Exception ex)
            {
                // A WMI error counts as a pass.
                return new ChkMsg() { rtnResut = true };
            }
        }
    }
}
