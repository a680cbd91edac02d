/*
 * Data shapes for a response: a list of control strings, a status with code and text, and a custom
 * part with a status and renewed signature certificate, encryption certificate and encryption
 * private key strings.
 */
using System.Collections.Generic;

namespace IPCCheckServer.Bizlogic
{
    public class Custom
    {
        public string status { get; set; }
        public string renewalSignatureCert { get; set; }
        public string renewalEncryptionCert { get; set; }
        public string renewalEncryptionPrivateKey { get; set; }
    }

    public class Status
    {
        public string code { get; set; }
        public string text { get; set; }
    }

    public class RsDataEnity
    {
        public List<string> controls { get; set; }
        public Custom custom { get; set; }
        public Status status { get; set; }
    }
}
