/*
 * Loads the mobile certificate from the file path in DetectionContext.Instance.MobileCertEnc and
 * checks that the current local time falls inside its validity period. A certificate outside that
 * period yields rtnResut = false plus a "详细信息" entry quoting both bounds. A valid certificate, or
 * a missing file, yields true with no detail.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.IO;
using MessageObject;
using System.Diagnostics.Eventing;
using System.Security.Principal;
using IPCCheckServer;
namespace IPCCheckServer.CheckBizlogic
{
    /// <summary>
    /// 检验证书是否过期
    /// </summary>
    [CheckMethodAttribute(GName = CheckGroup.f手机证书检测, Des_CN = "证书有效期检测", Xh = 74, AreaFlag = "MobileCert")]
    public class MobileCertValidDate : CheckBase
    {
        public override ChkMsg Check(object obj)
        {
           string filePath= DetectionContext.Instance.MobileCertEnc;
           
            string certText = "";
            if (File.Exists(filePath))
            {
                StreamReader sr = new StreamReader(filePath, Encoding.UTF8);
                certText = sr.ReadToEnd();
                sr.Close();
                // The file is read as UTF-8 text and then turned back into bytes with the system
                // default encoding before the certificate is built from them.
                byte[] b64byte = System.Text.Encoding.Default.GetBytes(certText);
                X509Certificate2 oCert = new X509Certificate2(b64byte);
                DateTime dt = DateTime.Now;
                // DateTime.Compare returns a positive number when its first argument is later, so
                // this catches both an expired certificate (now after NotAfter) and one not yet
                // valid (NotBefore after now).
                if (DateTime.Compare(dt, oCert.NotAfter) > 0 || DateTime.Compare(oCert.NotBefore, dt) > 0)
                {
                    ChkMsg chkerr = new ChkMsg();
                    chkerr.rtnResut = false;
                    chkerr.rtnExtends = new Dictionary<string, string>() { { "详细信息", "手机证书有效日期\t始：" + oCert.NotBefore.ToString() + "\t至：" + oCert.NotAfter.ToString() + "\t请及时下载新的手机证书:" } };
                    return chkerr;
                }
                else
                {
                    ChkMsg chkerr = new ChkMsg();
                    chkerr.rtnResut = true;
                    return chkerr;
                }
            }
            else
            {
                ChkMsg chkerr = new ChkMsg();
                chkerr.rtnResut = true;
                return chkerr;
            }
        }
    }
}
