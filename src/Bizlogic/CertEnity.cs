/*
 * Holds a device number with its signature and encryption certificate strings.
 */
namespace IPCCheckServer.Bizlogic
{  
    class CertEnity
    {
        public string deviceNum { get; set; }
        public string signatureCert { get; set; }
        public string encryptionCert { get; set; }
    
    }
}
