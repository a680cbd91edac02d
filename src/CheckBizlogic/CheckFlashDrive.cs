/*
 * Check passes when the FlashPlayerActiveX key exists under HKLM SOFTWARE and fails otherwise;
 * Repair starts a bundled installer and reports success as soon as the process is launched,
 * without waiting for it to finish.
 */
using MessageObject;
using MessageObject.Bizlogic;
using Microsoft.Win32;
using System.Diagnostics;

namespace IPCCheckServer.CheckBizlogic
{
    /// <summary>
    /// Flash控件安装检测
    /// </summary>
    [CheckMethodAttribute(GName = CheckGroup.g开标大厅配置检测, Des_CN = "Flash控件安装检测", Xh = 68, AreaFlag = "OpenBid")]
    public class CheckFlashDrive : CheckBase
    {
        public override ChkMsg Check(object obj)
        {

            string keyFlashName = @"SOFTWARE\Macromedia\FlashPlayerActiveX";
            // OpenSubKey returns null for a missing key, which is the failing case.
            var resultFlash = Registry.LocalMachine.OpenSubKey(keyFlashName);
            if (resultFlash == null)
            {
                return new ChkMsg()
                {
                    rtnResut = false
                };
            }
            return new ChkMsg()
            {
                rtnResut = true
            };
        }
        /// <summary>
        /// 修复Flash注册
        /// </summary>
        /// <param name="state"></param>
        /// <returns></returns>
        public override ChkMsg Repair(object state)
        {
            //启动驱动安装程序
            string appstartName = Process.GetCurrentProcess().MainModule.FileName.Replace(@"IPCCheckServer.exe", @"Setup\先锋盾驱动安装\BidCmpDriver.exe");
            // The installer path comes from swapping the exe name in the running module's path,
            // e.g. C:\App\IPCCheckServer.exe becomes C:\App\Setup\先锋盾驱动安装\BidCmpDriver.exe.
            Process.Start(appstartName);
            return new ChkMsg() { rtnResut = true };
        }
    }
}
