using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;

namespace MessageObject.Bizlogic
{
    /// <summary>The user's personal certificate store, where certificates left over from expired keys remain.</summary>
    public static class CheckCommon
    {
        private static X509Store OpenStore(OpenFlags flags)
        {
            X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            store.Open(flags);
            return store;
        }

        private static X509Certificate2[] ExpiredCerts(X509Store store)
        {
            return store.Certificates.Cast<X509Certificate2>().Where(c => c.NotAfter < DateTime.Now).ToArray();
        }

        /// <summary>How many certificates the user's personal store (IE's certificate list) holds.</summary>
        public static int GetIECertCount()
        {
            X509Store store = OpenStore(OpenFlags.ReadOnly);
            int count = store.Certificates.Count;
            store.Close();
            return count;
        }

        /// <summary>
        /// Whether the store passes the residue check: true when left-over (expired) certificates
        /// may stay (allowRest), or when there are none.
        /// </summary>
        public static bool HasCertRest(bool allowRest)
        {
            X509Store store = OpenStore(OpenFlags.ReadOnly);
            bool clean = ExpiredCerts(store).Length == 0;
            store.Close();
            return allowRest || clean;
        }

        /// <summary>Removes the left-over (expired) certificates from the store.</summary>
        public static void ClearCert()
        {
            X509Store store = OpenStore(OpenFlags.ReadWrite);
            foreach (X509Certificate2 cert in ExpiredCerts(store))
            {
                store.Remove(cert);
            }
            store.Close();
        }

        /// <summary>Deletes the seal control's cached files (the iWebOA folder under the temp folder).</summary>
        public static void CleariWebOAFile(object state)
        {
            string dir = Path.Combine(Path.GetTempPath(), "iWebOA");
            if (Directory.Exists(dir))
                Directory.Delete(dir, true);
        }
    }
}
