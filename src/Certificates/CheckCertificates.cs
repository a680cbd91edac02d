/*
 * Requests the mobile certificates once through the CA library and records the outcome in static
 * state. CheckMPCAInit gets a CA instance and builds its parameters with CAParamInstance. It sends
 * a file request, then stores the returned encryption and signing certificates in the ini section,
 * in the shared Gloab fields and, through write_txt, in a file under CAP8Files. The signing
 * certificate's serial number is stored as the device number. The fields are static, so every
 * caller sees cbase, IsScanCode and IsCAInit as the last run left them.
 */
using EpointCaDotNet;
using EpointCaDotNet.TBFile;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace IPCCheckServer.Certificates
{
    public class CheckCertificates
    {
        /// <summary>
        /// Replaced on each CheckMPCAInit call by the instance for CA type 195, and left set after
        /// the call returns.
        /// </summary>
        public static CABase cbase = null;
        /// <summary>
        /// Becomes true after a successful request; a failed request restores the value saved
        /// before the call, so an earlier success is kept.
        /// </summary>
        public static bool IsScanCode = false;
        /// <summary>
        /// 1 after a successful request and 0 after a failed one; CheckMPCAInit returns this value
        /// when no exception occurs.
        /// </summary>
        public static int IsCAInit = 0;
        public static string MPEncert = "";
        public static string MPSigncert = "";
        /// <summary>
        /// Returns 1 or 0. An exception in any step, including parsing the signing certificate,
        /// returns 0 and leaves IsCAInit as already set by this call.
        /// </summary>
        public static int CheckMPCAInit()
        {
            try
            {
                MessageObject.Ini ini = new MessageObject.Ini();
                // The stored mobile certificates are blanked first, so a run that fails before
                // they are written again leaves them empty rather than holding the last scan's values.
                ini.SetValue("MP_CESAP", "MobileCertEnc", "");
                ini.SetValue("MP_CESAP", "MobileCertSign", "");

                bool preScanCode = IsScanCode;
                cbase = EPointCA.GetCAInstance(195);

                Dictionary<string, string> param = CAParamInstance();
                // This overwrites the ZwfwyURL entry from CAParamInstance, so the server choice
                // made there does not reach this request.
                param["ZwfwyURL"] = "https://mportal.epoint.com.cn/sup/showmessage.html";

                TBFileCAContext context = TBFileCAContext.getInstance(param);
                context.body.qrinfo.des = "扫码下载移动APP验证印章合法性";

                RtnMsg result = cbase.ProcessTBFileRequest(context);


                // The certificates below are stored whatever the result, so a failed request still
                // writes what the context holds.
                if (result.IsGood == true)
                {
                    IsScanCode = true;
                    IsCAInit = 1;
                }
                else
                {
                    IsScanCode = preScanCode;
                    IsCAInit = 0;
                }

                ini.SetValue("MP_CESAP", "MobileCertEnc", context.body.qrinfo.certobject.decryptcert);
                ini.SetValue("MP_CESAP", "MobileCertSign", context.body.qrinfo.certobject.signcert);
                MessageObject.Helpers.Gloab.MobileCertEnc = context.body.qrinfo.certobject.decryptcert;
                MessageObject.Helpers.Gloab.MobileCertSign = context.body.qrinfo.certobject.signcert;

                //获取移动端证书的序列号
                byte[] certbuffer;
                // The signing certificate text is encoded with the system default code page and
                // parsed as an X509 certificate; its serial number becomes both BztDogNum and the
                // CaInfo ini value.
                certbuffer = Encoding.Default.GetBytes(MessageObject.Helpers.Gloab.MobileCertSign);

                System.Security.Cryptography.X509Certificates.X509Certificate2 mobilesigncert = new System.Security.Cryptography.X509Certificates.X509Certificate2(certbuffer);
                MessageObject.Helpers.Gloab.BztDogNum = mobilesigncert.SerialNumber;
                ini.SetValue("MP_CESAP", "CaInfo", mobilesigncert.SerialNumber);

                //保存证书
                write_txt(MessageObject.Helpers.Gloab.MobileCertEnc, "MobileCertEnc.cer");

                return IsCAInit;
            }
            catch (Exception)
            {
                return 0;
            }
        }
        /// <summary>
        /// Builds the fixed parameter set for a CA request. ZwfwyURL takes a mapped address when
        /// MP_ServerURL equals either of the two listed server addresses, and MP_ServerURL itself
        /// otherwise.
        /// </summary>
        public static Dictionary<string, string> CAParamInstance()
        {
            Dictionary<string, string> param = new Dictionary<string, string>();
            string URL = MessageObject.DetectionContext.Instance.MP_ServerURL == "61.152.114.219:9200"
                || MessageObject.DetectionContext.Instance.MP_ServerURL == "117.158.213.235:9200" ? "zwfw.ggzyjy.sh.gov.cn/f/yfj" : MessageObject.DetectionContext.Instance.MP_ServerURL; ;

            param["ZwfwyURL"] = URL;
            param["CASERVERURL"] = "http://121.89.203.121";
            param["TIMESERVERURL"] = "http://121.228.74.233:9080";
            param["Mark"] = "http://121.89.203.121";
            return param;

        }
        /// <summary>
        /// Writes the content plus a line break to the named file in CAP8Files under the startup
        /// folder, creating the folder if needed and replacing any existing file.
        /// </summary>
        public static void write_txt(string content, string txtName)
        {
            string filepath = Application.StartupPath + "\\CAP8Files\\" + txtName;
            if (!Directory.Exists(Application.StartupPath + "\\CAP8Files"))
            {
                Directory.CreateDirectory(Application.StartupPath + "\\CAP8Files");
            }
            StreamWriter sw;
            if (File.Exists(filepath))
            {
                File.Delete(filepath);
                sw = File.CreateText(filepath);
            }
            else
            {
                sw = File.CreateText(filepath);
            }
            ////开始写入
            sw.WriteLine(content);
            ////关闭流
            sw.Close();
        }
    }
}
