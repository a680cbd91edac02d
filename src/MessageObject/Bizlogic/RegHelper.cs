using System;
using System.Linq;
using Microsoft.Win32;

namespace MessageObject.Bizlogic
{
    /// <summary>Registry probes for ActiveX registration and IE settings.</summary>
    public static class RegHelper
    {
        /// <summary>Reads the CLSID registered for a ProgID (HKCR\ProgID\CLSID); Guid.Empty when none is.</summary>
        public static void CLSIDFromProgID(string progId, out Guid clsid)
        {
            clsid = Guid.Empty;
            using (RegistryKey key = Registry.ClassesRoot.OpenSubKey(progId + @"\CLSID"))
            {
                Guid parsed;
                if (key != null && Guid.TryParse(key.GetValue("") as string, out parsed))
                    clsid = parsed;
            }
        }

        /// <summary>The Version registered for a CLSID (HKCR\CLSID\{clsid}\Version); "" when none is.</summary>
        public static string GetVersion(string clsid)
        {
            using (RegistryKey key = Registry.ClassesRoot.OpenSubKey(@"CLSID\" + new Guid(clsid).ToString("B") + @"\Version"))
            {
                return key == null ? "" : (key.GetValue("") as string ?? "");
            }
        }

        /// <summary>Whether the key exists and holds a subkey or a value of that name.</summary>
        public static bool IsRegistryExist(RegistryKey root, string subKey, string name)
        {
            using (RegistryKey key = root.OpenSubKey(subKey))
            {
                return key != null && (key.GetSubKeyNames().Contains(name) || key.GetValue(name) != null);
            }
        }

        /// <summary>Whether the registry editor is locked by policy (DisableRegistryTools).</summary>
        public static bool regIslocked()
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Policies\System"))
            {
                return key != null && Convert.ToInt32(key.GetValue("DisableRegistryTools", 0)) != 0;
            }
        }

        /// <summary>
        /// Lets IE download and run the upload control from its codebase in the trusted sites zone:
        /// "download signed ActiveX" (1001) and "download unsigned ActiveX" (1004) set to enable (0).
        /// </summary>
        public static void OpenBigFileUpOCX()
        {
            using (RegistryKey zone = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\Internet Settings\Zones\2"))
            {
                zone.SetValue("1001", 0, RegistryValueKind.DWord);
                zone.SetValue("1004", 0, RegistryValueKind.DWord);
            }
        }
    }
}
