using System;
using System.Data;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace MessageObject.Bizlogic
{
    public static class FileOpi
    {
        public static string ConvertDataSetToXML(DataSet ds)
        {
            using (StringWriter writer = new StringWriter())
            {
                ds.WriteXml(writer);
                return writer.ToString();
            }
        }

        /// <summary>Creates the folder; with clear set, an existing one is emptied first.</summary>
        public static void CreateDir(string path, bool clear)
        {
            if (clear && Directory.Exists(path))
                Directory.Delete(path, true);
            Directory.CreateDirectory(path);
        }
    }

    /// <summary>IE's list of pre-approved ActiveX controls, which run without asking the user.</summary>
    public static class IESafeSet
    {
        public static RegistryKey InitActiveX()
        {
            return Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\Ext\PreApproved");
        }

        public static void SetActiveX(RegistryKey preApproved, string clsid)
        {
            preApproved.CreateSubKey(clsid).Close();
        }
    }

    public static class TimeHelper
    {
        /// <summary>Sets the user's date and time formats to the ones the signing client parses.</summary>
        public static bool SetDateTimeFormat()
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Control Panel\International"))
            {
                key.SetValue("sShortDate", "yyyy-MM-dd");
                key.SetValue("sLongDate", "yyyy'年'M'月'd'日'");
                key.SetValue("sTimeFormat", "HH:mm:ss");
            }
            return true;
        }
    }

    /// <summary>Clears the SSL session cache, which only Windows' schannel can do.</summary>
    public class SSLHelper
    {
        public static readonly SSLHelper Instance = new SSLHelper();

        [DllImport("schannel.dll")]
        private static extern bool SslEmptyCache(IntPtr pszTargetName, uint dwFlags);

        public bool clearSslCatch()
        {
            return SslEmptyCache(IntPtr.Zero, 0);
        }
    }
}
