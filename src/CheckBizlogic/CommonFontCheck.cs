/*
 * Makes sure two named fonts are installed and installs them when they are missing. Check joins
 * the names of all installed font families into one comma-separated string and passes if both font
 * names appear in it. Otherwise Check calls Repair itself, so checking a machine without the fonts
 * also installs them and returns Repair's result. Repair copies each font file from the
 * application's startup folder into the Windows fonts folder, loads it with AddFontResource and
 * records it with WriteProfileString. Any exception during Check fails it.
 */
using EncodedString;
using IPCCheckServer.Bizlogic;
using MessageObject;
using System;
using System.Drawing.Text;
using System.Runtime.InteropServices;

namespace IPCCheckServer.CheckBizlogic
{
    [CheckMethod(GName = CheckGroup.h系统检测, Des_CN = "系统字体环境检测", Xh = 21, AreaFlag = "nomoralsys")]
    public class CommonFontCheck : CheckBase
    {
        /// <summary>
        /// Writes a key/value pair into a named section of the system profile; here it records the
        /// font name against its file.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern int WriteProfileString(string lpszSection, string lpszKeyName, string lpszString);
        [DllImport("user32.dll", EntryPoint = "SendMessage")]
        public static extern int SendMessage(
              int hWnd, // handle to destination window
              int Msg, 	// message
              int wParam, // first message parameter
              int lParam   // second message parameter
              );
        [DllImport("gdi32")]
        public static extern int AddFontResource(string lpFileName);

        public override ChkMsg Check(object state)
        {
            try
            {
                string LocalAllInstallFontStr = "";
                InstalledFontCollection installedFontCollection = new InstalledFontCollection();
                var fontFamilies = installedFontCollection.Families;
                for (int i = 0; i < fontFamilies.Length; i++)
                {
                    LocalAllInstallFontStr += fontFamilies[i].Name + ",";
                }
                // Contains on the joined string is a substring test, so a family whose name only
                // includes one of these names also counts.
                if (LocalAllInstallFontStr.Contains("标书基本字库") && LocalAllInstallFontStr.Contains("标书光学识别字库"))
                {
                    return new ChkMsg { rtnResut = true };
                }
                else
                {
                    // Repair's result becomes the check result.
                    return Repair(state);
                }

            }
            catch (Exception)
            {
                return new ChkMsg { rtnResut = false };
            }
        }
        public override ChkMsg Repair(object state)
        {
            InstallFont(EncodedStringHelper.Check39msWin_ttf, "标书基本字库");
            InstallFont(EncodedStringHelper.ShiZhenBarcode, "标书光学识别字库");
            return new ChkMsg { rtnResut = true };
        }
        private static void InstallFont(string FontFileName, string FontName)
        {
            string Dir = Environment.GetEnvironmentVariable(EncodedStringHelper.windir) + EncodedStringHelper._FONTS_;
            string FontFilePath = Dir + EncodedStringHelper.szDoubleSlash + FontFileName;
            // If the file already exists in the fonts folder nothing is done: no copy, no load and
            // no profile entry.
            if (!System.IO.File.Exists(FontFilePath))
            {
                string SourceFilePath = System.Windows.Forms.Application.StartupPath + EncodedStringHelper.szDoubleSlash + FontFileName;//(注意将字体文件放到你的应用程序启动目录下）
                // File.Copy throws if the source is missing; inside Check that exception becomes a
                // failed result, while a direct Repair call lets it propagate.
                System.IO.File.Copy(SourceFilePath, FontFilePath);//要求当前用户需要有管理员权限
                AddFontResource(FontFilePath);//将字体文件安装到系统资源中
                // The entry name is the display name plus the TrueType suffix string, and its
                // value is the bare file name.
                WriteProfileString(EncodedStringHelper._FONTS, FontName + EncodedStringHelper.TrueType, FontFileName);

            }
        }
    }
}
