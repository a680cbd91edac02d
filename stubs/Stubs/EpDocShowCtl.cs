// Stand-in for the seal client's plug-in contract (Alvorio.ZTB.WebControls.EpDocShowCtl.IPdf): the
// interface that the seal client's SignatureCheck.dll implements. Only the members the program calls.
namespace Alvorio.ZTB.WebControls.EpDocShowCtl
{
    public interface IPdf
    {
        /// <summary>Number of seal images the client holds for this licence.</summary>
        int GetImgCnt(string licenseKey);

        /// <summary>Checks the seals of the PDF at path.</summary>
        bool SignCheck(string path, string license, string licenseKey);
    }
}
