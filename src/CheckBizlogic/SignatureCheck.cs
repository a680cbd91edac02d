/*
 * Performs a sample signing check for mobile CA setups only. Check asks the configured CA instance
 * for its PIN level and passes at once unless the level is 9. Otherwise it reads the license from
 * the param dictionary, signs a fresh copy of the template PDF through SignControl, deletes the
 * copy and returns the signing result as the check result.
 */
using IPCCheckServer.SignCheck;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using EpointCaDotNet;
using MessageObject.Bizlogic;
using MessageObject;

namespace IPCCheckServer.CheckBizlogic
{
    [CheckMethodAttribute(GName = CheckGroup.b证书检测, Des_CN = "签章检测", Xh = 7, AreaFlag = "nomoralCA")]
    public class SignatureCheck : CheckBase
    {
        public override ChkMsg Check(object param)
        {
            string sType = DetectionContext.Instance.CAType;
            CABase cbase = EPointCA.GetCAInstance(Convert.ToInt32(sType));
            if (cbase.CheckPinLevel() != 9)//不是手机ca则直接返回
            {
                ChkMsg chkMsg1 = new ChkMsg();
                chkMsg1.rtnResut = true;
                return chkMsg1;
            }

            // param must be a Dictionary<string, string> holding a "license" entry; any other
            // object, or a missing key, throws here.
            string strlic = ((Dictionary<string, string>)param)["license"];
            string path = CopyPDFFile(Application.StartupPath, @"template\证照.pdf");

            bool result = SignControl.Instance.SignCheck(path, strlic, DetectionContext.Instance.LicenseKey);
            // The copy is deleted whatever the signing result, so only the template stays in
            // place.
            File.Delete(path);
            ChkMsg chkMsg = new ChkMsg();
            chkMsg.rtnResut = result;
            return chkMsg;
        }
        /// <summary>
        /// Returns a new GUID-named copy of the template under Temp, so concurrent checks never
        /// share one file; Copy throws if the template is missing. The check deletes the copy.
        /// </summary>
        private string CopyPDFFile(string dicPath, string fileName)
        {
            #region 复制模板 防冲突
            string pdfPath = Path.Combine(dicPath, fileName);
            FileInfo info = new FileInfo(pdfPath);

            // The template's folder is created if it is missing, but File.Copy below still needs
            // the template file itself.
            if (!Directory.Exists(info.DirectoryName))
            {
                Directory.CreateDirectory(info.DirectoryName);
            }

            //创建文件夹
            FileOpi.CreateDir(info.DirectoryName + @"\Temp", false);

            // The path is built by concatenation, for example <startup>\template\Temp\<guid>.pdf.
            string newPdfPath = info.DirectoryName + @"\Temp\" + System.Guid.NewGuid().ToString() + ".pdf";

            File.Copy(pdfPath, newPdfPath);

            return newPdfPath;
            #endregion


        }
    }
}
