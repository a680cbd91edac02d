/*
 * Tests one check or repair at a time through Host.Check, which runs a named check through
 * CheckEngine with Host.Job's logger, plus a few whole passes through Host.Run. Most tests change
 * shared state: DetectionContext settings, the UsbKey folder, registry keys in HKCU, HKCR and
 * HKLM, certificate stores and the thread culture. They restore that state in finally blocks,
 * because every test shares one process, one DoJob and one DetectionContext.Instance. Writing to
 * HKLM and HKCR needs write access to those hives on the machine that runs the tests.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using MessageObject;
using Microsoft.Win32;
using Xunit;

namespace IPCCheckServer.Tests
{
    /// <summary>The rules the jobs rest on: settings, the engine, the key, the registry and the certificate store.</summary>
    public class RuleTests
    {
        [Fact]
        public void IsCheckDes_CN_LeavesAListedCheckOutOfAPass()
        {
            // NoCheckDes_CN names checks that passes leave out. Adding one name should drop only
            // that check.
            DetectionContext.Instance.NoCheckDes_CN.Add(ChkName.CA_SIGN_ARITHMETIC);
            try
            {
                List<IpcMsg> msgs = Host.Run(job => job.DoCheckAction_Normal("", ""));

                Assert.DoesNotContain(msgs, m => m.msgType == ChkName.CA_SIGN_ARITHMETIC);
                // A neighbouring check still runs, so the listing removed one item and did not end
                // the pass early.
                Assert.Contains(msgs, m => m.msgType == ChkName.CA_SERVICE_ENABLE);
                // IsCheckDes_CN reports a listed name as true.
                Assert.True(DetectionContext.IsCheckDes_CN(false, ChkName.CA_SIGN_ARITHMETIC));
            }
            finally
            {
                // Removed in finally so that later passes send CA_SIGN_ARITHMETIC again.
                DetectionContext.Instance.NoCheckDes_CN.Remove(ChkName.CA_SIGN_ARITHMETIC);
            }
        }

        [Fact]
        public void IsCheckDes_CN_SignDetectLeftOutStillRunsTheSigningCheck()
        {
            DetectionContext.Instance.NoCheckDes_CN.Add(ChkName.SIGN_DETECT);
            try
            {
                // Both signing passes must follow the same rule, so one loop tries each. Host.Run
                // clears ckMap between them.
                foreach (Action<DoJob> pass in new Action<DoJob>[] { job => job.DoCheckAction_Normal("123456", CheckConst.IS_TRUE), job => job.DoCheckAction_OpBid("123456", CheckConst.IS_TRUE) })
                {
                    List<IpcMsg> msgs = Host.Run(pass);

                    // SIGN_DETECT is left out, but the signature check SIGN_DETECT_NONE is still
                    // sent and passes, and the pass still reaches END_CHECK.
                    Assert.DoesNotContain(msgs, m => m.msgType == ChkName.SIGN_DETECT);
                    Assert.Equal(CheckConst.CHECK_PASSED, msgs.Single(m => m.msgType == ChkName.SIGN_DETECT_NONE).rtnResut);
                    Assert.Equal(ChkName.END_CHECK, msgs.Last().msgType);
                }
            }
            finally
            {
                DetectionContext.Instance.NoCheckDes_CN.Remove(ChkName.SIGN_DETECT);
            }
        }

        [Fact]
        public void CheckEngine_ReportsAnUnknownClassAsAFailedCheck()
        {
            // An unknown class name comes back as a failed result from both AutoCheck and
            // AutoRepair rather than as an exception.
            Assert.False(Host.Check("NoSuchCheck").rtnResut);
            Assert.False(Bizlogic.CheckEngine.Instance().AutoRepair(Host.Job.logger, "NoSuchCheck").rtnResut);
        }

        [Fact]
        public void KeyChecks_SignVerifyEncryptAndDecryptWithTheKey()
        {
            Assert.True(Host.Check(ChkName.CSP_DETECT).rtnResut);
            Assert.True(Host.Check(ChkName.SIGN_DETECT_NONE).rtnResut);
            Assert.True(Host.Check(ChkName.CA_SIGN_ARITHMETIC).rtnResut);
            // The hardware certificate check returns exactly one extend value, and it must equal
            // this string.
            Assert.Equal("1A2B3C01", Host.Check(ChkName.CSP_HW_CERT).rtnExtends.Values.Single());
        }

        [Fact]
        public void KeyChecks_FailWithoutTheKey()
        {
            string key = Path.Combine(Host.Dir, "UsbKey");
            Directory.Move(key, key + ".away");
            try
            {
                Assert.False(Host.Check(ChkName.CSP_DETECT).rtnResut);
                // An empty signature is expected to surface as errcode 签名失败 (signing failed).
                Assert.Equal("签名失败", Host.Check(ChkName.SIGN_DETECT_NONE).rtnExtends["errcode"]);
                var pin = Host.Check(ChkName.PIN_ERROR, new Dictionary<string, string> { { CheckItems.INPUTUSERPIN, "123456" } });
                Assert.False(pin.rtnResut);
                // PIN answer 2 must give the message telling the user to check service and driver
                // installation first, not a wrong-PIN result.
                Assert.Contains("请先检测服务和驱动安装情况", pin.rtnMsg);
            }
            finally
            {
                // Moved back in finally so that later tests find the key again.
                Directory.Move(key + ".away", key);
            }
        }

        [Fact]
        public void DeviceNumber_NeedsALicenceWhenTheSettingsAskForOne()
        {
            Dictionary<string, string> controls = DetectionContext.Instance.Controls;
            // Under the default settings the device number is read without a licence and the check
            // passes.
            Assert.True(Host.Check("CheckDeviceNum").rtnResut);
            controls["CAType"] = "TBFILE";
            controls["3"] = "GENERATE";
            try
            {
                Assert.False(Host.Check("CheckDeviceNum").rtnResut);
                IpcMsg msg = Host.Run(job => job.CheckExistCA()).Single();
                Assert.Equal(CheckConst.CHECK_UNPASSED, msg.rtnResut);
                // CheckExistCA is expected to pass the licence error on in its message.
                Assert.Contains("授权", msg.rtnMsg);
            }
            finally
            {
                // Puts both settings back to USBKEY.
                controls["CAType"] = controls["3"] = "USBKEY";
            }
        }

        [Fact]
        public void RootCertificateCheck_LooksInTheUsersRootStore()
        {
            X509Certificate2 root = new X509Certificate2(Path.Combine(Host.Dir, "UsbKey", "sign.cer"));
            X509Store store = new X509Store(StoreName.Root, StoreLocation.CurrentUser);
            string rootCA = DetectionContext.Instance.RootCA;
            // RootCA lists the required roots by name, separated by commas. Here the key's own
            // signing certificate serves as the root.
            DetectionContext.Instance.RootCA = "Stand-in Key User";
            try
            {
                // Before the certificate is added to the current user's Root store, the check must
                // fail.
                Assert.False(Host.Check(ChkName.CA_STORE_EXIST).rtnResut);
                store.Open(OpenFlags.ReadWrite);
                store.Add(root);
                Assert.True(Host.Check(ChkName.CA_STORE_EXIST).rtnResut);
                // Every listed root must be there, the first as well as the second.
                DetectionContext.Instance.RootCA = "No Such Root,Stand-in Key User";
                Assert.False(Host.Check(ChkName.CA_STORE_EXIST).rtnResut);
            }
            finally
            {
                // The certificate is removed and RootCA restored even when an assertion fails.
                store.Remove(root);
                store.Close();
                DetectionContext.Instance.RootCA = rootCA;
            }
        }

        [Fact]
        public void TrustedSiteCheck_PutsTheAddressesInTheTrustedZone()
        {
            const string domain = @"Software\Microsoft\Windows\CurrentVersion\Internet Settings\ZoneMap\Domains\localhost";
            // Deletes any earlier localhost entry, so the check itself must create it for the
            // assertion to mean anything.
            Registry.CurrentUser.DeleteSubKeyTree(domain, false);

            Assert.True(Host.Check(ChkName.OS_RECORD_USE).rtnResut);

            // 2 is the number of the Trusted sites zone. A DWORD comes back as a boxed int, which
            // is why it equals the int 2.
            Assert.Equal(2, Registry.CurrentUser.OpenSubKey(domain).GetValue("http"));
            Registry.CurrentUser.DeleteSubKeyTree(domain, false);
        }

        [Fact]
        public void ControlChecks_FollowTheProgIDsRegistration()
        {
            string progId = DetectionContext.Instance.Controls["签名控件"];
            // Fails until the ProgID from Controls["签名控件"] is registered.
            Assert.False(Host.Check(ChkName.PLUGIN_INSTALL).rtnResut);
            // A CLSID default value under the ProgID key in HKCR is enough to make the check pass.
            // The test registers nothing under that GUID.
            Registry.ClassesRoot.CreateSubKey(progId + @"\CLSID").SetValue("", "{2BABB6A3-05A8-4C8C-8631-61C6D466823A}");
            try
            {
                Assert.True(Host.Check(ChkName.PLUGIN_INSTALL).rtnResut);
            }
            finally
            {
                Registry.ClassesRoot.DeleteSubKeyTree(progId, false);
            }
        }

        [Fact]
        public void PluginExist_FailsOnABannedPluginUntilRepaired()
        {
            string progId = DetectionContext.Instance.Controls["不允许安装的插件"];
            Registry.ClassesRoot.CreateSubKey(progId + @"\CLSID").SetValue("", "{3BC0D56E-AD34-4C19-8563-713C60892F20}");
            try
            {
                // The ProgID from Controls["不允许安装的插件"] names a plugin that must not be installed.
                // Registering it makes PLUGIN_EXIST fail.
                Assert.False(Host.Check(ChkName.PLUGIN_EXIST).rtnResut);
                Assert.True(Bizlogic.CheckEngine.Instance().AutoRepair(Host.Job.logger, ChkName.PLUGIN_EXIST).rtnResut);
                // The repair must delete the whole ProgID key, not only its CLSID subkey.
                Assert.Null(Registry.ClassesRoot.OpenSubKey(progId));
            }
            finally
            {
                Registry.ClassesRoot.DeleteSubKeyTree(progId, false);
            }
        }

        [Fact]
        public void ServiceAutoBoot_PassesOnlyForAnAutomaticStart()
        {
            string service = @"SYSTEM\CurrentControlSet\Services\" + DetectionContext.Instance.Controls["CA狗服务"];
            RegistryKey key = Registry.LocalMachine.CreateSubKey(service);
            try
            {
                // Start 3 is a service started on demand, which fails. Start 2 is an automatic
                // start, the only value this test shows passing.
                key.SetValue("Start", 3, RegistryValueKind.DWord);
                Assert.False(Host.Check(ChkName.CA_DOG_SERVICE_AUTOBOOT).rtnResut);
                key.SetValue("Start", 2, RegistryValueKind.DWord);
                Assert.True(Host.Check(ChkName.CA_DOG_SERVICE_AUTOBOOT).rtnResut);
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree(service, false);
            }
        }

        [Fact]
        public void InstalledChecks_FindTheirKeysInTheMachineHive()
        {
            string[] keys = { @"SOFTWARE\Epdriver", @"SOFTWARE\Webs\WebComps", @"SOFTWARE\Macromedia\FlashPlayerActiveX" };
            foreach (string key in keys)
            {
                // Empty keys are created with no values, so these three checks pass on the key's
                // existence alone.
                Registry.LocalMachine.CreateSubKey(key).Close();
            }
            try
            {
                Assert.True(Host.Check("CheckEpdriver").rtnResut);
                Assert.True(Host.Check("CheckHKWS").rtnResut);
                Assert.True(Host.Check("CheckFlashDrive").rtnResut);
            }
            finally
            {
                foreach (string key in keys)
                {
                    Registry.LocalMachine.DeleteSubKeyTree(key, false);
                }
            }
        }

        [Fact]
        public void MobileCertCheck_FailsOnAnUnreadableCertificate()
        {
            string sign = DetectionContext.Instance.MobileCertSign;
            // Text that is not a certificate must make CRYPTOX_DECRYPT fail rather than throw out
            // of the engine.
            DetectionContext.Instance.MobileCertSign = "not a certificate";
            try
            {
                Assert.False(Host.Check(ChkName.CRYPTOX_DECRYPT).rtnResut);
            }
            finally
            {
                DetectionContext.Instance.MobileCertSign = sign;
            }
        }

        [Fact]
        public void TimeCheck_ComparesWithTheTimeServer()
        {
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            // Pins the thread culture to zh-CN so that culture-dependent formatting in the check
            // runs the same on any machine. The culture is restored in finally.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("zh-CN");
            // Binds UDP port 123 on the configured NtpServer address, so that address must belong
            // to this machine for the test to run.
            using (UdpClient server = new UdpClient(new IPEndPoint(IPAddress.Parse(DetectionContext.Instance.NtpServer), 123)))
            {
                // Answers one request with a server time an hour behind this machine's.
                Task.Run(() =>
                {
                    IPEndPoint client = null;
                    server.Receive(ref client);
                    byte[] answer = new byte[48];
                    answer[0] = 0x24;
                    // Whole seconds since 1900, taken one hour before the current UTC time.
                    ulong seconds = (ulong)(DateTime.UtcNow.AddHours(-1) - new DateTime(1900, 1, 1)).TotalSeconds;
                    for (int i = 0; i < 4; i++)
                    {
                        // Writes the low 32 bits of the seconds into bytes 32 to 35, most
                        // significant first: i = 0 shifts by 24, i = 3 by 0.
                        answer[32 + i] = (byte)(seconds >> (24 - 8 * i));
                    }
                    server.Send(answer, answer.Length, client);
                });
                try
                {
                    CheckBizlogic.ChkMsg msg = Host.Check("CheckTimeEnvironment");

                    Assert.False(msg.rtnResut);
                    // The one-hour gap must be reported as 60 minutes in ErrorDetail, and a gap
                    // that large fails the check.
                    Assert.Contains("时间误差为60分钟", msg.rtnExtends["ErrorDetail"]);
                }
                finally
                {
                    Thread.CurrentThread.CurrentCulture = culture;
                }
            }
        }

        [Fact]
        public void OfficeProbes_ReadWhatTheRegistryHolds()
        {
            const string uninstall = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\";
            const string patch = @"SOFTWARE\Harvard Souce Patch Pro";
            const string product = @"SYSTEM\CurrentControlSet\Control\ProductOptions";
            // An uninstall entry whose name is not WPS, so it must not count as an office suite.
            Registry.LocalMachine.CreateSubKey(uninstall + "SomeTool").Close();
            // The patch key's default value names a file that is not there.
            Registry.LocalMachine.CreateSubKey(patch).SetValue("", Path.Combine(Host.Dir, "NoSuchPatch.exe"));
            RegistryKey options = Registry.LocalMachine.CreateSubKey(product);
            options.SetValue("ProductType", "WinNT");
            // Expected to read as "WinNT," + "Terminal Server," + "SingleUserTS,": each part is
            // followed by a comma, including the last.
            options.SetValue("ProductSuite", new[] { "Terminal Server", "SingleUserTS" }, RegistryValueKind.MultiString);
            try
            {
                // No Word here, and an installed program that is not WPS is no office suite.
                Assert.False(Host.Check("WordSaveAsPdfCheck").rtnResut);
                Assert.False(Host.Check("CheckOfficeVersion").rtnResut);
                Registry.LocalMachine.CreateSubKey(uninstall + "WPS Office").Close();
                // Once an uninstall entry named WPS Office exists, the supported office prefix is
                // "wps".
                Assert.Equal("wps", Bizlogic.SysUtils.GetSupportOfficePrefx());
                // A patch key naming a file that is gone is no patch.
                Assert.False(Bizlogic.SysUtils.IsOfficePatch());
                Assert.Equal("WinNT,Terminal Server,SingleUserTS,", Bizlogic.SysUtils.GetProductName());
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree(uninstall + "SomeTool", false);
                Registry.LocalMachine.DeleteSubKeyTree(uninstall + "WPS Office", false);
                Registry.LocalMachine.DeleteSubKeyTree(patch, false);
                Registry.LocalMachine.DeleteSubKeyTree(product, false);
            }
        }
    }
}
