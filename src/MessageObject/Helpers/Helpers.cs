/*
 * Small shared helpers: process-wide mutable strings that start empty, a routine that kills
 * processes by name, and per-user entries for IE's trusted sites under ZoneMap\Domains.
 */
using System;
using System.Diagnostics;
using Microsoft.Win32;

namespace MessageObject.Helpers
{
    /// <summary>Values shared across one run: the mobile certificates and the key number.</summary>
    public static class Gloab
    {
        public static string MobileCertEnc = "";
        public static string MobileCertSign = "";
        public static string BztDogNum = "";
    }

    public static class ProcessState
    {
        /// <summary>Ends every process of that name.</summary>
        public static void KillProce(string processName)
        {
            foreach (Process process in Process.GetProcessesByName(processName))
            {
                process.Kill();
            }
        }
    }

    /// <summary>IE's trusted sites zone (zone 2), per user, under ZoneMap\Domains.</summary>
    public static class TrustSiteHelper
    {
        private const string DOMAINS = @"Software\Microsoft\Windows\CurrentVersion\Internet Settings\ZoneMap\Domains\";
        private const int TRUSTED_ZONE = 2;

        private static Uri ToUri(string hostUrl)
        {
            return new Uri(hostUrl.Contains("://") ? hostUrl : "http://" + hostUrl);
        }

        public static void addTrustSite(string hostUrl)
        {
            Uri uri = ToUri(hostUrl);
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(DOMAINS + uri.Host))
            {
                // Only the host names the key, so any path or port in the input is ignored.
                key.SetValue(uri.Scheme, TRUSTED_ZONE, RegistryValueKind.DWord);
            }
        }

        public static void deleteTrustSite(string hostUrl)
        {
            // Deletes the host's whole key, every scheme included. The false argument makes an
            // absent host a no-op.
            Registry.CurrentUser.DeleteSubKeyTree(DOMAINS + ToUri(hostUrl).Host, false);
        }
    }
}
