using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Xml.Linq;
using MessageObject;
using MessageObject.Helpers;
using Xunit;

namespace IPCCheckServer.Tests
{
    /// <summary>Each job of the program, run through DoJob as Program runs it, judged by the messages the host receives.</summary>
    public class JobTests
    {
        /// <summary>
        /// The order of checks in a login pass, closing with END_CHECK: 16 names. A signing pass
        /// sends the same sequence after PinChecks.
        /// </summary>
        private static readonly string[] LoginPass =
        {
            ChkName.ANTIVIRUSSOFT_INSTALL, ChkName.ANTIVIRUSSOFT_REALTIME, ChkName.ANTIVIRUSSOFT_LATEST, ChkName.CA_SIGN_ARITHMETIC,
            ChkName.CA_SERVICE_ENABLE, ChkName.CA_SERVICE_AUTOBOOT, ChkName.PLUGIN_INSTALL, ChkName.CA_DOG_SERVICE_AUTOBOOT,
            ChkName.PLUGIN_EXIST, ChkName.ENGINE_COMPLETE, ChkName.PLUGIN_COMPLETE, ChkName.ENGINE_EXIST, ChkName.CERT_FILE,
            ChkName.CA_STORE_EXIST, ChkName.APPDATE_PATH, ChkName.END_CHECK
        };

        /// <summary>
        /// The 11 checks a signing pass sends before LoginPass, PIN first. A signing pass therefore
        /// sends 11 + 16 = 27 messages.
        /// </summary>
        private static readonly string[] PinChecks =
        {
            ChkName.PIN_ERROR, ChkName.OS_EXIST, ChkName.CSP_DETECT, ChkName.CSP_SECURITY_ENABLE, ChkName.OS_INSTALL_ACTIVE,
            ChkName.OS_RECORD_USE, ChkName.CSP_HW_EXIST, ChkName.CSP_HW_CERT, ChkName.SIGN_DETECT, ChkName.SIGN_DETECT_NONE,
            ChkName.SIGNET_SERVICE
        };

        /// <summary>
        /// Reduces messages to their types so that Assert.Equal compares two sequences element by
        /// element and in order.
        /// </summary>
        private static string[] Types(List<IpcMsg> msgs)
        {
            return msgs.Select(m => m.msgType).ToArray();
        }

        [Fact]
        public void CheckUserPin_ReportsTheKeysAnswerToThePin()
        {
            IpcMsg right = Host.Run(job => job.CheckUserPin("123456")).Single();
            IpcMsg wrong = Host.Run(job => job.CheckUserPin("654321")).Single();

            // The PIN result travels under PIN_ERROR whether it passed or failed, so only rtnResut
            // tells the two calls apart.
            Assert.Equal(ChkName.PIN_ERROR, right.msgType);
            Assert.Equal(CheckConst.CHECK_PASSED, right.rtnResut);
            Assert.Equal(CheckConst.CHECK_UNPASSED, wrong.rtnResut);
        }

        [Fact]
        public void GetCertInfo_SendsTheKeysTwoCertificates()
        {
            IpcMsg msg = Host.Run(job => job.GetCertInfo()).Single();

            Assert.Equal(ChkName.ACCOUNT_CERT_DETECT, msg.msgType);
            Assert.Equal(CheckConst.CHECK_PASSED, msg.rtnResut);
            // Compared with the raw PEM text of the key files, keyed by the CertType names. Any
            // reformatting between the key and the message would fail this.
            Assert.Equal(File.ReadAllText(Path.Combine(Host.Dir, "UsbKey", "sign.cer")), msg.rtnExtends[CertType.SIGN.ToString()]);
            Assert.Equal(File.ReadAllText(Path.Combine(Host.Dir, "UsbKey", "enc.cer")), msg.rtnExtends[CertType.ENC.ToString()]);
        }

        [Fact]
        public void DoCheckAction_Normal_RunsThePinChecksOnlyForASigningCheck()
        {
            // IS_TRUE marks a signing check and adds the PIN checks. "0" gives the login pass
            // alone.
            List<IpcMsg> signing = Host.Run(job => job.DoCheckAction_Normal("123456", CheckConst.IS_TRUE));
            List<IpcMsg> login = Host.Run(job => job.DoCheckAction_Normal("123456", "0"));

            // Concat keeps the PIN checks in front, so the signing pass must send them before any
            // login check.
            Assert.Equal(PinChecks.Concat(LoginPass), Types(signing));
            Assert.Equal(LoginPass, Types(login));
        }

        [Fact]
        public void DoCheckAction_OpBid_AddsTheHostChecks()
        {
            // Empty PIN and flag, so no PIN checks run.
            List<IpcMsg> msgs = Host.Run(job => job.DoCheckAction_OpBid("", ""));

            // Compared with LoginPass, this pass puts four host checks after CA_SIGN_ARITHMETIC
            // (REMOTECONTROL_INSTALL, OS_TRIGGLER, CDROM_INSTALL, USB_READ) and leaves out
            // CA_STORE_EXIST: 19 messages.
            Assert.Equal(new[] { ChkName.ANTIVIRUSSOFT_INSTALL, ChkName.ANTIVIRUSSOFT_REALTIME, ChkName.ANTIVIRUSSOFT_LATEST,
                ChkName.CA_SIGN_ARITHMETIC, ChkName.REMOTECONTROL_INSTALL, ChkName.OS_TRIGGLER, ChkName.CDROM_INSTALL, ChkName.USB_READ,
                ChkName.CA_SERVICE_ENABLE, ChkName.CA_SERVICE_AUTOBOOT, ChkName.PLUGIN_INSTALL, ChkName.CA_DOG_SERVICE_AUTOBOOT,
                ChkName.PLUGIN_EXIST, ChkName.ENGINE_COMPLETE, ChkName.PLUGIN_COMPLETE, ChkName.ENGINE_EXIST, ChkName.CERT_FILE,
                ChkName.APPDATE_PATH, ChkName.END_CHECK }, Types(msgs));
        }

        [Fact]
        public void DoCheckAction_MPCA_RunsTheMobileChecks()
        {
            // Starts true so that the closing assertion proves the pass returned false, not that
            // the variable kept a default.
            bool result = true;
            List<IpcMsg> msgs = Host.Run(job => result = job.DoCheckAction_MPCA());

            // Four CRYPTOX checks, then the service and plugin part of the login pass up to
            // CERT_FILE. The antivirus checks, CA_STORE_EXIST and APPDATE_PATH are not in this
            // pass.
            Assert.Equal(new[] { ChkName.CRYPTOX_INSTALL, ChkName.CRYPTOX_REIGSTRY_STATUS, ChkName.CRYPTOX_CODEBAS_SET, ChkName.CRYPTOX_DECRYPT,
                ChkName.CA_SERVICE_ENABLE, ChkName.CA_SERVICE_AUTOBOOT, ChkName.PLUGIN_INSTALL, ChkName.CA_DOG_SERVICE_AUTOBOOT,
                ChkName.PLUGIN_EXIST, ChkName.ENGINE_COMPLETE, ChkName.PLUGIN_COMPLETE, ChkName.ENGINE_EXIST, ChkName.CERT_FILE,
                ChkName.END_CHECK }, Types(msgs));
            // Some checks fail on this machine (no services, no controls), and IsTrue fails the pass.
            Assert.Contains(msgs, m => m.IsTrue());
            Assert.False(result);
        }

        [Fact]
        public void DoEnvironmentRepair_RepairsTheServicesAndPlugins()
        {
            List<IpcMsg> msgs = Host.Run(job => job.DoEnvironmentRepair());

            // Three repairs and END_CHECK. The service repairs come first, so msgs[0] is the CaOCX
            // Helper Service result.
            Assert.Equal(new[] { ChkName.CA_SERVICE_AUTOBOOT, ChkName.CA_DOG_SERVICE_AUTOBOOT, ChkName.PLUGIN_EXIST, ChkName.END_CHECK }, Types(msgs));
            // Neither service exists here, so neither can be set to start automatically.
            Assert.Equal("服务不存在：CaOCX Helper Service", msgs[0].rtnMsg);
            // The plugin repair still reports a pass even though both service repairs fail.
            Assert.Equal(CheckConst.CHECK_PASSED, msgs[2].rtnResut);
        }

        [Fact]
        public void DoEnvironmentRepair_Single_ClearCert_RemovesExpiredCertificates()
        {
            // Puts an already expired certificate from the test data into the current user's
            // personal store for the repair to find.
            X509Certificate2 expired = new X509Certificate2(Path.Combine(Host.Dir, "data", "expired.cer"));
            X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadWrite);
            store.Add(expired);
            store.Close();

            // The repair is named by its check class. Its message type is that name, "ClearCert",
            // not a ChkName constant.
            List<IpcMsg> msgs = Host.Run(job => job.DoEnvironmentRepair_Single("ClearCert"));

            Assert.Equal(new[] { "ClearCert", ChkName.END_CHECK }, Types(msgs));
            Assert.Equal(CheckConst.CHECK_PASSED, msgs[0].rtnResut);
            store.Open(OpenFlags.ReadOnly);
            // validOnly is false, so an expired certificate left in the store would still be found
            // here.
            Assert.Empty(store.Certificates.Find(X509FindType.FindByThumbprint, expired.Thumbprint, false));
            store.Close();
        }

        [Fact]
        public void GetCheckList_ListsTheAttributedChecksInXhOrder()
        {
            IpcMsg msg = Host.Run(job => job.GetCheckList()).Single();

            Assert.Equal(ChkName.GET_CHECK_ITEM, msg.msgType);
            List<XElement> rows = XDocument.Parse(msg.rtnMsg).Root.Elements("rows").ToList();
            // The int cast of an XElement throws when Xh is missing or not a number, so every row
            // must carry a numeric Xh.
            int[] xh = rows.Select(r => (int)r.Element("Xh")).ToArray();
            Assert.Equal(xh.OrderBy(x => x), xh);
            // ClearCert must be listed and CountOfSignature must not, so the list is not simply
            // every class in the namespace.
            Assert.Contains(rows, r => (string)r.Element("ClassName") == "IPCCheckServer.CheckBizlogic.ClearCert");
            Assert.DoesNotContain(rows, r => (string)r.Element("ClassName") == "IPCCheckServer.CheckBizlogic.CountOfSignature");
        }

        [Fact]
        public void CheckExistCA_ReportsTheKeysDeviceNumber()
        {
            IpcMsg msg = Host.Run(job => job.CheckExistCA()).Single();

            Assert.Equal(ChkName.USER_CA_DEVICENUM, msg.msgType);
            Assert.Equal(CheckConst.CHECK_PASSED, msg.rtnResut);
            Assert.Equal(File.ReadAllText(Path.Combine(Host.Dir, "UsbKey", "devicenum.txt")).Trim(), msg.rtnMsg);
        }

        [Fact]
        public void CheckExistMCA_StoresThePhonesCertificates()
        {
            string ini = Path.Combine(Host.Dir, Ini.FILE_NAME);
            // The job writes to the settings file. Its text is kept here and written back in
            // finally, so later tests read the original settings.
            string settings = File.ReadAllText(ini);
            try
            {
                IpcMsg msg = Host.Run(job => job.CheckExistMCA()).Single();

                Assert.Equal(ChkName.USER_MCA_UUID, msg.msgType);
                Assert.Equal(CheckConst.CHECK_PASSED, msg.rtnResut);
                string serial = new X509Certificate2(Path.Combine(Host.Dir, "UsbKey", "sign.cer")).SerialNumber;
                Assert.Equal(serial, Gloab.BztDogNum);
                Dictionary<string, string> mobile = new Ini().GetSection("MP_CESAP");
                Assert.Equal(serial, mobile["CaInfo"]);
                Assert.Equal(File.ReadAllText(Path.Combine(Host.Dir, "UsbKey", "enc.cer")), mobile["MobileCertEnc"]);
            }
            finally
            {
                File.WriteAllText(ini, settings);
            }
        }

        [Fact]
        public void Program_ReportsAnUnknownJobOrMissingArgumentsAsAnException()
        {
            // Each run waits up to 60 seconds for the program to exit. An unknown job name, and a
            // known job without its PIN argument, each produce one EXCEPTION message.
            Assert.Equal(ChkName.EXCEPTION, Host.RunProgram("NoSuchJob").Single().msgType);
            Assert.Equal(ChkName.EXCEPTION, Host.RunProgram("CheckUserPin").Single().msgType);
            // Given its argument, the same job sends its own result message.
            Assert.Equal(ChkName.PIN_ERROR, Host.RunProgram("CheckUserPin 123456").Single().msgType);
        }
    }
}
