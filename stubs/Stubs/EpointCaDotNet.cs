// Stand-in for the CA SDK (EpointCaDotNet) that drives the signing key, a USB device that this
// machine does not have. The "key" is the folder UsbKey beside the program: sign.cer and enc.cer
// (PEM certificates), sign.key and enc.key (RSA private keys as .NET XML), pin.txt and
// devicenum.txt. Signing, verification, encryption and decryption are done for real with those
// keys. Licence-keyed calls are licence checks and always refuse. It calls no address.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using EpointCaDotNet.TBFile;

namespace EpointCaDotNet
{
    public class RtnMsg
    {
        public bool IsGood;
    }

    public class CABase
    {
        /// <summary>"0" when the signing certificate can be read and is in its validity period, "1" otherwise.</summary>
        public string CheckCert()
        {
            if (EPointCA.EpCertInit(0, "", "") != 1)
                return "1";
            X509Certificate2 cert = EPointCA.ReadCert("sign.cer");
            return DateTime.Now >= cert.NotBefore && DateTime.Now <= cert.NotAfter ? "0" : "1";
        }

        /// <summary>The key needs no signet driver repair: 0, nothing was repaired.</summary>
        public int Repair4D2(int mode)
        {
            return 0;
        }

        public bool NeedRootCheck()
        {
            return true;
        }

        /// <summary>A USB key, not a mobile certificate (level 9).</summary>
        public int CheckPinLevel()
        {
            return 0;
        }

        public string GetDeviceNum()
        {
            return EPointCA.KeyExists() ? EPointCA.ReadKeyFile("devicenum.txt").Trim() : "";
        }

        public string GetDeviceNumWithLic(string licenseKey)
        {
            throw new InvalidOperationException("授权码校验失败：未获得许可");
        }

        /// <summary>Answers the mobile certificate request as the phone would, with the key's two certificates.</summary>
        public RtnMsg ProcessTBFileRequest(TBFileCAContext context)
        {
            if (!EPointCA.KeyExists())
                return new RtnMsg { IsGood = false };
            context.body.qrinfo.certobject.signcert = EPointCA.ReadKeyFile("sign.cer");
            context.body.qrinfo.certobject.decryptcert = EPointCA.ReadKeyFile("enc.cer");
            return new RtnMsg { IsGood = true };
        }
    }

    public static class EPointCA
    {
        internal static string KeyFolder
        {
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "UsbKey"); }
        }

        internal static bool KeyExists()
        {
            return File.Exists(Path.Combine(KeyFolder, "sign.cer")) && File.Exists(Path.Combine(KeyFolder, "enc.cer"));
        }

        internal static string ReadKeyFile(string name)
        {
            return File.ReadAllText(Path.Combine(KeyFolder, name), Encoding.UTF8);
        }

        internal static X509Certificate2 ReadCert(string name)
        {
            return new X509Certificate2(Encoding.ASCII.GetBytes(ReadKeyFile(name)));
        }

        private static RSA ReadPrivateKey(string name)
        {
            RSA rsa = RSA.Create();
            rsa.FromXmlString(ReadKeyFile(name));
            return rsa;
        }

        public static CABase GetCAInstance(int caType)
        {
            return new CABase();
        }

        public static int CAInit(int caType)
        {
            return KeyExists() ? 1 : 0;
        }

        public static int EpCertInit(int index, string certType, string filter)
        {
            return KeyExists() ? 1 : 0;
        }

        /// <summary>The key keeps no session open between calls, so there is nothing to close.</summary>
        public static void EpCAClose()
        {
        }

        /// <summary>1 for the right PIN, 0 for a wrong one, 2 when no key answers.</summary>
        public static int Ep_CheckUserPin(string pin)
        {
            if (!KeyExists())
                return 2;
            return ReadKeyFile("pin.txt").Trim() == pin ? 1 : 0;
        }

        public static string GetCertConext()
        {
            return KeyExists() ? ReadKeyFile("sign.cer") : "";
        }

        public static string GetCertEncrypt()
        {
            return KeyExists() ? ReadKeyFile("enc.cer") : "";
        }

        public static string GetCertSN()
        {
            return KeyExists() ? ReadCert("sign.cer").SerialNumber : "";
        }

        public static string GetCertValidDate()
        {
            return KeyExists() ? ReadCert("sign.cer").NotAfter.ToString("yyyy-MM-dd HH:mm:ss") : "";
        }

        /// <summary>The subject DN of the signing certificate, or the value of one item of it (such as "CN").</summary>
        public static string GetCertDN(string item)
        {
            if (!KeyExists())
                return "";
            X500DistinguishedName dn = ReadCert("sign.cer").SubjectName;
            if (string.IsNullOrEmpty(item))
                return dn.Name;
            foreach (string part in dn.Decode(X500DistinguishedNameFlags.UseNewLines).Split('\n'))
            {
                string[] pair = part.Trim().Split(new[] { '=' }, 2);
                if (pair.Length == 2 && pair[0] == item)
                    return pair[1];
            }
            return "";
        }

        /// <summary>Base64 RSA-SHA256 signature of the UTF-8 text with the signing key; "" when there is no key.</summary>
        public static string EpSignData(string data, int flag)
        {
            if (!KeyExists())
                return "";
            using (RSA rsa = ReadPrivateKey("sign.key"))
            {
                byte[] sig = rsa.SignData(Encoding.UTF8.GetBytes(data), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                return Convert.ToBase64String(sig);
            }
        }

        public static string EpDataVerify(string data, string cert, string signature, int flag, string p1, int p2, int p3)
        {
            try
            {
                X509Certificate2 x509 = new X509Certificate2(Encoding.ASCII.GetBytes(cert));
                bool ok = x509.GetRSAPublicKey().VerifyData(Encoding.UTF8.GetBytes(data), Convert.FromBase64String(signature),
                    HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                return ok ? "签名验证成功" : "签名验证失败";
            }
            catch (Exception ex)
            {
                return "签名验证失败：" + ex.Message;
            }
        }

        /// <summary>Encrypts the UTF-8 text for the given certificate, or the key's encryption certificate when none is given.</summary>
        public static string GetEncryptSK(string data, string cert)
        {
            if (string.IsNullOrEmpty(cert))
                cert = GetCertEncrypt();
            X509Certificate2 x509 = new X509Certificate2(Encoding.ASCII.GetBytes(cert));
            byte[] enc = x509.GetRSAPublicKey().Encrypt(Encoding.UTF8.GetBytes(data), RSAEncryptionPadding.Pkcs1);
            return Convert.ToBase64String(enc);
        }

        public static string GetDecryptSK(string data)
        {
            using (RSA rsa = ReadPrivateKey("enc.key"))
            {
                return Encoding.UTF8.GetString(rsa.Decrypt(Convert.FromBase64String(data), RSAEncryptionPadding.Pkcs1));
            }
        }
    }
}

namespace EpointCaDotNet.TBFile
{
    public class TBFileCertObject
    {
        public string signcert = "";
        public string decryptcert = "";
    }

    public class TBFileQrInfo
    {
        public string des = "";
        public TBFileCertObject certobject = new TBFileCertObject();
    }

    public class TBFileBody
    {
        public TBFileQrInfo qrinfo = new TBFileQrInfo();
    }

    /// <summary>One mobile certificate request; the phone's answer lands in body. The stand-in calls no server, so the request's addresses go unused.</summary>
    public class TBFileCAContext
    {
        public TBFileBody body = new TBFileBody();

        public static TBFileCAContext getInstance(System.Collections.Generic.Dictionary<string, string> param)
        {
            return new TBFileCAContext();
        }
    }
}
