/*
 * Checks whether a control is installed by reading a version-list file on disk. If the context's
 * HasControl value differs from EncodedStringHelper.HasControl, the check passes straight away.
 * Otherwise WMI reports the system type, and that picks the Program Files root. The file named by
 * OcxVersionFileName under its windows nt\inetsrv folder is read whole. The check passes only when
 * that text contains DetectionContext.OcxVersion, and a missing file fails it.
 */
using EncodedString;
using IPCCheckServer.Bizlogic;
using MessageObject;
using System;
using System.IO;
using System.Management;

namespace IPCCheckServer.CheckBizlogic
{
    [CheckMethod(GName = CheckGroup.e控件检测, Des_CN = "驱动安装检测", Xh = 22, AreaFlag = "zalratix")]

    public class CheckControlInit : CheckBase
    {
        public override ChkMsg Check(object param)
        {
            // Any HasControl value other than the expected one makes the check pass without
            // looking at disk.
            if (!DetectionContext.Instance.HasControl.Equals(EncodedStringHelper.HasControl))
            {
                return new ChkMsg { rtnResut = true };
            }

            string sSysType = string.Empty;
            ConnectionOptions co = new System.Management.ConnectionOptions();
            ManagementScope ms = new ManagementScope("\\\\localhost", co);
            ObjectQuery oq = new ObjectQuery("select * from Win32_ComputerSystem");
            ManagementObjectSearcher mos = new ManagementObjectSearcher(ms, oq);
            ManagementObjectCollection moc = mos.Get();
            // If several Win32_ComputerSystem rows come back, the last one's SystemType wins; with
            // none, sSysType stays empty and the ProgramFiles branch is taken.
            foreach (ManagementObject mo in moc)
            {
                sSysType = mo["SystemType"].ToString();
            }
            moc.Dispose();
            mos.Dispose();

            string path;
            // Only the exact text "x64-based PC" selects ProgramW6432, the 64-bit Program Files;
            // any other value uses ProgramFiles, which for a 32-bit process on 64-bit Windows is
            // the x86 folder.
            if (sSysType.Equals("x64-based PC"))
            {
                path = Environment.GetEnvironmentVariable("ProgramW6432") + "//windows nt//inetsrv//";
            }
            else
            {
                path = Environment.GetEnvironmentVariable("ProgramFiles") + "//windows nt//inetsrv//";
            }

            if (!File.Exists(path + DetectionContext.Instance.OcxVersionFileName))
            {
                return new ChkMsg { rtnResut = false };
            }
            var fileStream = File.OpenRead(path + DetectionContext.Instance.OcxVersionFileName);

            var streamReader = new StreamReader(fileStream);
            var ocxVersionList = streamReader.ReadToEnd();
            streamReader.Close();
            // IndexOf is a substring test, so a listed version that merely starts with the wanted
            // one also matches, e.g. "1.2" is found in "1.23".
            if (ocxVersionList.IndexOf(DetectionContext.Instance.OcxVersion) < 0)
            {
                return new ChkMsg { rtnResut = false };
            }
            return new ChkMsg { rtnResut = true };
        }
    }
}
