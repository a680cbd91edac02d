/*
 * Passes when DetectionContext.MobileCertSign parses as an X.509 certificate with a non-empty
 * issuer, and fails in every other case, including an empty string or a parse error.
 */
using MessageObject;
using System.Security.Cryptography.X509Certificates;

namespace IPCCheckServer.CheckBizlogic
{
    /// <summary>
    /// 证书加解密检测
    /// </summary>
    [CheckMethodAttribute(GName = CheckGroup.f手机证书检测, Des_CN = "证书加解密检测", Xh = 73, AreaFlag = "MobileCert")]
    public class MobileCertCheck : CheckBase
    {
        public override ChkMsg Check(object obj)
        {
            try
            {
                string mobileCertEnc = DetectionContext.Instance.MobileCertEnc;
                string mobileCertSign = "";
                string issuer = "";

                if (DetectionContext.Instance.MobileCertSign != "")
                {
                    mobileCertSign = DetectionContext.Instance.MobileCertSign;
                    // Encoding.Default is the system ANSI code page; the resulting bytes are
                    // handed to X509Certificate2, which accepts DER or Base64 text.
                    byte[] b = System.Text.Encoding.Default.GetBytes(mobileCertSign);
                    X509Certificate2 c = new X509Certificate2(b);
                    issuer = c.Issuer;
                }

                if (issuer != "")//验证手机证书
                {
                    return new ChkMsg() { rtnResut = true };
                }
                else
                {
                    return new ChkMsg() { rtnResut = false };
                }

            }
            catch
            {
                // A null MobileCertSign also ends here, since GetBytes throws on null.
                return new ChkMsg() { rtnResut = false };
            }
        }
    }
}
