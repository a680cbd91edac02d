/*
 * Passes when SysUtils reports Word's save-as-PDF support. Repair runs the AxOfficeInsttalPdf_exe
 * installer with its command string and reports InstallProcess's result.
 */
using EncodedString;
using IPCCheckServer.Bizlogic;
using MessageObject;
using MessageObject.Helpers;

namespace IPCCheckServer.CheckBizlogic
{
    [CheckMethod(GName = CheckGroup.h系统检测, Des_CN = "SaveAsPdf控件检测", Xh = 20, AreaFlag = "nomoralsys")]

    public class WordSaveAsPdfCheck : CheckBase
    {
        public override ChkMsg Check(object state)
        {
            bool rz = SysUtils.IsWordSaveAsPdf();
            return new ChkMsg { rtnResut = rz };

        }
        public override ChkMsg Repair(object state)
        {
            bool rz = SysUtils.InstallProcess(EncodedStringHelper.AxOfficeInsttalPdf_exe, EncodedStringHelper.CommandAxOfficeInsttalPdf_exe);
            return new ChkMsg { rtnResut = rz };
        }
    }
}
