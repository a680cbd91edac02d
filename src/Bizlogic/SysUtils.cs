/*
 * Static helpers that inspect the local Windows machine through WMI, the registry, the file system
 * and the service manager, and that stage or run bundled setup files. The version probes build on
 * one another: GetFilter calls GetSupportOfficePrefx, which calls GetOfficeVersion, which tries
 * the Word registry probe first and the Uninstall-key probe second. The repair and install helpers
 * look for a file under "files\win7" in the startup folder first and fall back to "files\xp". The
 * class keeps no state, so every call reads the machine afresh.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Xml.Serialization;
using System.Management;
using System.Diagnostics;
using Microsoft.Win32;
using System.Windows.Forms;
using System.Security.Permissions;
using System.ServiceProcess;
namespace IPCCheckServer.Bizlogic
{
    /// <summary>
    /// Every member is static, and each call rereads the registry, WMI or disk.
    /// </summary>
    public class SysUtils
    {
        /// <summary>
        /// Returns the processor address width from WMI, or the width of the current process when
        /// the query fails.
        /// </summary>
        public static int GetSysAddressWidth()
        {
            try
            {
                String strBit = String.Empty;
                ConnectionOptions conn = new ConnectionOptions();
                ManagementScope scope = new ManagementScope("\\\\.\\root\\CIMV2", conn);
                ObjectQuery qry = new ObjectQuery("SELECT AddressWidth FROM Win32_Processor");
                ManagementObjectSearcher search = new ManagementObjectSearcher(scope, qry);
                ManagementObjectCollection rows = search.Get();
                // With several processor rows, the last one read wins.
                foreach (ManagementObject row in rows)
                {
                    strBit = row["AddressWidth"].ToString();
                }
                // With no rows, strBit stays empty and int.Parse throws, so control falls to the
                // catch block.
                return int.Parse(strBit);
            }
            catch 
            {
                // The fallback is IntPtr.Size, which gives the bitness of this process rather than
                // of the OS, so a 32-bit process on a 64-bit machine gets 32 here.
                if (IntPtr.Size == 4)
                {
                    return 32;
                }
                else if (IntPtr.Size == 8)
                {
                    return 64;
                }
                else
                {

                    throw new Exception("不确定的操作系统版本");
                }
            }
        }

        public static string GetWinDir()
        {
            // On a 64-bit system the 32-bit system files live in SysWOW64, so that folder is
            // chosen and not System32.
            if (GetSysAddressWidth() == 64)
            {
                return Environment.GetEnvironmentVariable("windir") + @"\SysWOW64";

            }
            else
            {
                return Environment.GetEnvironmentVariable("windir") + @"\System32";
            }
        }

        /// <summary>
        /// 获取Office版本
        /// </summary>
        /// <returns></returns>
        public static string GetOfficeVersion()
        {
            // The Word probe runs first, so a machine where both probes succeed reports "MsOffice"
            // plus the Word year.
            string ver = GetInstallWordVersion();
            if (!string.IsNullOrEmpty(ver))
            {
                return "MsOffice" + ver;
            }
            ver = GetInstallWPSVersion();
            if (!string.IsNullOrEmpty(ver))
            {
                return "WPS" + ver;
            }
            // An empty string means neither probe found anything; GetSupportOfficePrefx treats it
            // as unsupported.
            return "";
        }

        public static string GetInstallWordVersion()
        {
            RegistryKey localMachine = Registry.LocalMachine;
            // The probes run in order and the first hit wins. This first one reads the 11.0 key
            // under CurrentUser, and every later probe reads LocalMachine.
            RegistryKey key = Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Office\\11.0\\Word\\InstallRoot");
            if (key != null)
            {              
                // When Path is null, the ternary yields "" and File.Exists("") is false, so the
                // branch is skipped without an exception; otherwise "\WINWORD.EXE" is appended to
                // the stored folder.
                if (File.Exists(((key.GetValue("Path") == null) ? "" : key.GetValue("Path").ToString() + @"\WINWORD.EXE")))
                {
                    return "2003";
                }
            }
            // A hit on the App Paths entry returns "2010" before any version-numbered LocalMachine
            // key is read.
            key = localMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\Winword.exe");
            if (key != null)
            {               
                if (File.Exists(((key.GetValue("Path") == null) ? "" : key.GetValue("Path").ToString() + @"\WINWORD.EXE")))
                {
                    return "2010";
                }
            }
            key = localMachine.OpenSubKey(@"SOFTWARE\Microsoft\Office\11.0\Word\InstallRoot");
            if (key != null)
            {              
                if (File.Exists(((key.GetValue("Path") == null) ? "" : key.GetValue("Path").ToString() + @"\WINWORD.EXE")))
                {
                    return "2003";
                }
            }
            key = localMachine.OpenSubKey(@"SOFTWARE\Microsoft\Office\12.0\Word\InstallRoot");
            if (key != null)
            {
               
                if (File.Exists(((key.GetValue("Path") == null) ? "" : key.GetValue("Path").ToString() + @"\WINWORD.EXE")))
                {
                    return "2007";
                }
            }
            // The 14.0 key is opened three times. Each probe adds a different substring test on
            // Path and maps to a different result: "Office14\" gives "2010", "Common
            // Files\microsoft shared" gives "2003", and "2007" gives "2007".
            key = localMachine.OpenSubKey(@"SOFTWARE\Microsoft\Office\14.0\Word\InstallRoot");
            if (key != null)
            {              
                if (File.Exists(((key.GetValue("Path") == null) ? "" : key.GetValue("Path").ToString() + @"\WINWORD.EXE")) && key.GetValue("Path").ToString().Contains(@"Office14\"))
                {
                    return "2010";
                }
            }
            key = localMachine.OpenSubKey(@"SOFTWARE\Microsoft\Office\14.0\Word\InstallRoot");
            if (key != null)
            {
              
                if (File.Exists(((key.GetValue("Path") == null) ? "" : key.GetValue("Path").ToString() + @"\WINWORD.EXE")) && key.GetValue("Path").ToString().Contains(@"Common Files\microsoft shared")) 
                {
                    return "2003";
                }
            }
            key = localMachine.OpenSubKey(@"SOFTWARE\Microsoft\Office\14.0\Word\InstallRoot");
            if (key != null)
            {
              
                if (File.Exists(((key.GetValue("Path") == null) ? "" : key.GetValue("Path").ToString() + @"\WINWORD.EXE")) && key.GetValue("Path").ToString().Contains("2007"))
                {
                    return "2007";
                }
            }
            return "";
        }

        /// <summary>
        /// Returns the name of the first subkey under Uninstall whose name contains "WPS" (in any
        /// case, as key names are), or an empty string when there is none.
        /// </summary>
        public static string GetInstallWPSVersion()
        {
            RegistryKey localMachine = Registry.LocalMachine;
            RegistryKey key = localMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall");
            if ((key != null) && (key.SubKeyCount != 0))
            {
                string[] subKeyNames = key.GetSubKeyNames();
                // ToUpper makes the match case-insensitive. Array.Find returns the first matching
                // name in GetSubKeyNames order, and "??" turns no match into "".
                return Array.Find(subKeyNames, name => name.ToUpper().Contains("WPS")) ?? "";
            }
            return "";
        }

        /// <summary>
        /// 获得文档格式支持的前缀名
        /// </summary>
        /// <returns></returns>
        public static string GetSupportOfficePrefx()
        {
            string ver = GetOfficeVersion();
            if (string.IsNullOrEmpty(ver))
            {
                return "";
            }
            // Only exact version strings are mapped. For example, "MsOffice2003" gives "msoffice",
            // while any other "MsOffice..." value falls through to "".
            if (ver == "MsOffice2003" || ver == "MsOffice2007" || ver == "MsOffice2010")
            {
                return "msoffice";
            }
            // The exact "WPS2012" test must come before the StartsWith test, or it would be caught
            // by the general "wps" case.
            if (ver == "WPS2012")
            {
                return "wps2012";
            }
            if (ver.StartsWith("WPS"))
            {
                return "wps";
            }          
            return "";
        }

        public static string GetFilter(string otherFilter)
        {
            // Worked example: prefix "msoffice" and otherFilter ".doc" give tempstr
            // "msoffice.doc". The result is
            // "if(typeof(Alvorio)=='undefined')Alvorio=str;if(typeof(msofficedoc)=='undefined')msoffice.doc".
            // Dots are removed only inside the second typeof.
            string tempstr = GetSupportOfficePrefx() + otherFilter;
            // With no supported prefix, tempstr is just otherFilter, so the text is still built
            // from it alone.
            return @"if(typeof(Alvorio)=='undefined')" + @"Alvorio=str;if(typeof(" + tempstr.Replace(".", "") + @")=='undefined')" + tempstr;
        }

        /// <summary>
        /// 是否支持Word全文转换为PDF
        /// </summary>
        /// <returns></returns>
        public static bool IsWordSaveAsPdf()
        {
            // Each branch below returns true when it finds Word with PDF support; with none, the
            // result is false.
            RegistryKey localMachine = Registry.LocalMachine;
            // The first branch needs WINWORD.EXE under the 11.0 InstallRoot path plus an App Paths
            // entry for WinWord.exe. The App Paths entry only has to exist.
            RegistryKey node = localMachine.OpenSubKey(@"SOFTWARE\Microsoft\Office\11.0\Word\InstallRoot");
            if (node != null)
            {                
                if(File.Exists(((node.GetValue("Path") == null) ? "" : node.GetValue("Path").ToString() + @"\WINWORD.EXE")))
                {
                    node = localMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\WinWord.exe");
                    if (node != null)
                    {
                        return true;
                     }
                }
            }
            // The second and third branches both require the 14.0 WordAttachment key. They differ
            // only in where the WINWORD.EXE folder is read from.
            node = localMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\Winword.exe");
            if (node != null)
            {                
                if (File.Exists(((node.GetValue("Path") == null) ? "" : node.GetValue("Path").ToString() + @"\WINWORD.EXE"))) 
                {
                    node = localMachine.OpenSubKey(@"SOFTWARE\Microsoft\Office\14.0\WordAttachment");
                    if (node != null) 
                    {
                        return true;
                    }
                }
            }
            node = localMachine.OpenSubKey(@"SOFTWARE\Microsoft\Office\14.0\Word\InstallRoot");
            if (node != null)
            {                
                if (File.Exists(((node.GetValue("Path") == null) ? "" : node.GetValue("Path").ToString() + @"\WINWORD.EXE")))
                {
                    node = localMachine.OpenSubKey(@"SOFTWARE\Microsoft\Office\14.0\WordAttachment");
                    if (node != null) 
                    {
                        return true;
                    }                
                }
            }
            return false;
        }

        public static bool IsRegedAccdb()
        {
            RegistryKey localMachine = Registry.LocalMachine;
            // Only the presence of the key is tested; none of its values are read.
            RegistryKey node = localMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\ACCDB.exe");
            if (node != null)
            {
                return true;
            }
            return false;
        }

        public static bool IsSoapSDK()
        {
            RegistryKey localMachine = Registry.LocalMachine;
            RegistryKey node = localMachine.OpenSubKey(@"SOFTWARE\Microsoft\MSSoapSDK");
            if (node != null)
            {
                return true;
            }
            return false;
        }

        public static bool IsXccedZip()
        {
            RegistryKey localMachine = Registry.LocalMachine;
            // Presence of this license subkey is enough for true.
            RegistryKey node = localMachine.OpenSubKey(@"SOFTWARE\Xceed\Zip\v2.0\License\Compression");
            if (node != null)
            {
                return true;
            }
            return false;
        }

        public static Boolean IsOfficePatch()
        {
           
            RegistryKey localMachine = Registry.LocalMachine;
                RegistryKey node = localMachine.OpenSubKey(@"SOFTWARE\Harvard Souce Patch Pro");
                if (node != null)
                {
                    // The key's default value, read with an empty name, holds a file path. A
                    // missing or empty default value gives false.
                    if (string.IsNullOrEmpty(Convert.ToString(node.GetValue(""))))
                    {
                        return false;
                    }
                    // GetFileVersion returns an empty string for a missing file, so a stale path
                    // fails the check.
                    if (GetFileVersion(node.GetValue("").ToString()) == "" || new Version(GetFileVersion(node.GetValue("").ToString())) < new Version("2.1.0.0"))
                    {
                        return false;
                    }
                    return true;
                }
                else
                {
                    return false;

                }
        }

        public static string GetProductName()
        {
            RegistryKey node;
            string strName = "";
            string strRelease = "";
            try
            {
                node = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Control\ProductOptions");
                // Throws if the key or ProductType is missing. The catch block passes the
                // exception on to the caller.
                strName = node.GetValue("ProductType").ToString();
                // ProductSuite is cast to string[], so the value must be a multi-string. An empty
                // array adds nothing, which gives for example "Type,,".
                strRelease = string.Join(",", (string[])node.GetValue("ProductSuite"));
            }
            catch (Exception exc)
            {
                strName = "";
                throw exc;
            }

            // The result always ends with a comma. Example: type "WinNT" with suites "A" and "B"
            // gives "WinNT,A,B,".
            return strName + "," + strRelease + ",";

        }

        public static string GetMac()
        {
            String strMac = string.Empty;
            try
            {
                ManagementClass adapterConfig = new ManagementClass("Win32_NetworkAdapterConfiguration");
                ManagementObjectCollection moc = adapterConfig.GetInstances();
                foreach (ManagementObject mo in moc)
                {
                    // Only adapters with IP enabled are included.
                    if ((bool)mo["IPEnabled"] == true)
                    {
                        // Each MAC is followed by a comma, so two adapters give "mac1,mac2," and
                        // none give "".
                        strMac += mo["MacAddress"].ToString() + ",";
                    }
                }

            }

            catch (Exception exc)
            {
                strMac = "";
                throw exc;
            }
            return strMac;
        }

        public static string GetMDAC()
        {
            RegistryKey node;
            string strMDAC = "";
            try
            {
                node = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\DataAccess");
                // Any failure, such as a missing key or a null value, lands in the catch block,
                // and the method returns "".
                strMDAC = node.GetValue("FullInstallVer").ToString();
            }
            catch
            {
                strMDAC = "";
            }

            return strMDAC;
        }


        public static String GetFileVersion(String FileName)
        {

            // A missing file gives "", which IsOfficePatch relies on to reject stale paths.
            if (!File.Exists(FileName))
            {
                return "";
            }
            FileVersionInfo vi = FileVersionInfo.GetVersionInfo(FileName);
            // Built from the numeric parts rather than the FileVersion string. Example: parts 6,
            // 1, 7601, 0 give "6.1.7601.0".
            string fileVer = string.Format("{0}.{1}.{2}.{3}", vi.FileMajorPart, vi.FileMinorPart, vi.FileBuildPart, vi.FilePrivatePart);
            return fileVer;

        }

        //判断服务是否启动
        public static Boolean IsServiceStart(string serviceName)
        {
            ServiceController service = new ServiceController(serviceName);
            Boolean blnRunning = false;
            try
            {
                // Any status other than Stopped counts as started, including StartPending, Paused
                // and StopPending.
                if (!service.Status.Equals(ServiceControllerStatus.Stopped))
                {
                    blnRunning = true;                  
                }

                return blnRunning;
            }
            catch (Exception ex)
            {
                // Errors, such as a service name that is not installed, are rethrown as a plain
                // Exception carrying only the message.
                throw new Exception(ex.Message);

            }
        }

        //开启服务
        public static bool StartService(string serviceName)
        {
            // Starts as true, so a service that does not exist also returns true.
            bool blnRunning = true;

            if (ServiceIsExisted(serviceName))
            {
                ServiceController service = new ServiceController(serviceName);
                // Start is skipped when the service is already running or starting, so calling
                // this twice does not request a second start.
                if (service.Status != ServiceControllerStatus.Running && service.Status != ServiceControllerStatus.StartPending)
                {
                    service.Start();
                }

                // Polls up to 60 times with a one-second sleep each time. The result becomes false
                // only if the service is still not Running at the last check.
                for (int i = 0; i < 60; i++)
                {
                    service.Refresh();
                    System.Threading.Thread.Sleep(1000);
                    if (service.Status == ServiceControllerStatus.Running)
                    {
                        break;
                    }
                    else if (i == 59)
                    {
                        blnRunning = false;
                    }
                }
            }
            return blnRunning;
        }

        //判断服务是否存在
        public static bool ServiceIsExisted(string serviceName)
        {
            ServiceController[] services = ServiceController.GetServices();
            foreach (ServiceController s in services)
            {
                // The match is an exact, case-sensitive comparison against ServiceName.
                if (s.ServiceName == serviceName)
                {
                    return true;
                }
            }

            return false;
        }

        //检查控件是否注册
        public static bool IsRegistered(string clsid)
        {
            Boolean registered = false;
                // clsid is inserted as given, so the caller decides whether braces are included.
                string cls_key = string.Format(@"Licenses\{0}", clsid);
            RegistryKey myKey = Registry.ClassesRoot.OpenSubKey(cls_key);
            if (myKey != null)
                registered = true;
            // Only the presence of the Licenses subkey under ClassesRoot is tested.
            return registered;
        }

        //安装应用程序
        public static bool InstallProcess(string strName, string arguments)
        {
            try
            {
                // These two names are exempt from folder resolution and are passed to
                // Process.Start unchanged.
                if (!strName.Equals(@"DrawReceipts.exe") && !strName.Equals(@"reg_all.exe"))
                {
                    string path = System.Windows.Forms.Application.StartupPath + @"\files\win7\" + strName;
                    // If the win7 copy is missing, the xp path is used without checking it; when
                    // that path is also missing, Process.Start throws and the catch block reports
                    // the error.
                    if (!File.Exists(path))
                        path = System.Windows.Forms.Application.StartupPath + @"\files\xp\" + strName;
                    strName = path;
                }
                Process pps = Process.Start(strName, arguments);
                // Blocks until the child process exits. The exit code is not read, so any run that
                // starts and exits returns true.
                pps.WaitForExit();
                pps.Close();
                return true;
            }
            catch (Exception ex)
            {
                // Every failure is shown to the user in a message box instead of being thrown, so
                // callers only see false.
                System.Windows.Forms.MessageBox.Show(ex.Message);
                return false;
            }
           

        }

        public static bool RepairDllStatrup(string strName)
        {
            try
            {
                string path = System.Windows.Forms.Application.StartupPath + @"\files\win7\" + strName;
                if (!File.Exists(path))
                    path = System.Windows.Forms.Application.StartupPath + @"\files\xp\" + strName;
                // Overwrites any existing file of the same name in the startup folder.
                File.Copy(path, System.Windows.Forms.Application.StartupPath + @"\" + strName, true);
                return true;
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message);
                return false;
            }


        }

        public static bool RepairDllSysWinDir(string strName)
        {
            try
            {
                string path = System.Windows.Forms.Application.StartupPath + @"\files\win7\" + strName;
                if (!File.Exists(path))
                    path = System.Windows.Forms.Application.StartupPath + @"\files\xp\" + strName;
                // The target folder comes from GetWinDir, so on a 64-bit system the file goes to
                // SysWOW64. A failed copy, for example from lacking write rights there, shows a
                // message box and returns false.
                File.Copy(path, GetWinDir() + @"\" + strName, true);
                return true;
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message);
                return false;
            }


        }
    }


}
