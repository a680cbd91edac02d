// Stand-in for the program's hidden string table. The product hides these strings; they are not
// recovered here: every member exists and holds no text (null), so the checks that use them fail
// through their own error paths.
namespace EncodedString
{
    public static class EncodedStringHelper
    {
        public static readonly string AxOfficeInsttalPdf_exe;
        public static readonly string Check39msWin_ttf;
        public static readonly string CommandAxOfficeInsttalPdf_exe;
        public static readonly string CommandOfficeRepair_rar;
        public static readonly string Enabled;
        public static readonly string HasControl;
        public static readonly string OfficeRepair_rar;
        public static readonly string SYSTEM_FIPSALGORITHMPOLICY;
        public static readonly string ShiZhenBarcode;
        public static readonly string TrueType;
        public static readonly string _FONTS;
        public static readonly string _FONTS_;
        public static readonly string curl;
        public static readonly string curl_v;
        public static readonly string land;
        public static readonly string no;
        public static readonly string szDN;
        public static readonly string szDoubleSlash;
        public static readonly string unland;
        public static readonly string windir;
        public static readonly string yes;
    }
}
