// Stand-in for the seal client's plug-in SignatureCheck.dll, which the program loads from beside
// its exe. Every call is licence-keyed, and with no licence server to be had it always refuses.
using System;
using Alvorio.ZTB.WebControls.EpDocShowCtl;

namespace SignatureCheck
{
    public class PdfSignatureCheck : IPdf
    {
        public int GetImgCnt(string licenseKey)
        {
            throw Refuse();
        }

        public bool SignCheck(string path, string license, string licenseKey)
        {
            throw Refuse();
        }

        private static Exception Refuse()
        {
            return new UnauthorizedAccessException("电子印章授权校验失败：未获得许可");
        }
    }
}
