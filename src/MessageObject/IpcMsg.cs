/*
 * Defines what travels between this program and the host over .NET remoting. IpcMsg is serialized
 * and copied into the host, while ChannelQueue stays in the host and is reached through a proxy,
 * so each SendQueueMsg call runs in the host's process. The host drains the queue in arrival order
 * with TryReceiveQueueMsg. The constant classes hold the strings both sides agree on: result
 * values, message types and check names.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace MessageObject
{
    /// <summary>One result sent to the host; it crosses the IPC channel by value.</summary>
    [Serializable]
    public class IpcMsg
    {
        public string msgHead;
        public string msgType;
        /// <summary>
        /// IsTrue compares this string with CheckConst.CHECK_PASSED, so any other text, null
        /// included, counts as not passed.
        /// </summary>
        public string rtnResut;
        public string rtnMsg;
        /// <summary>
        /// May be null; the host prints nothing for the extras then.
        /// </summary>
        public Dictionary<string, string> rtnExtends;

        /// <summary>True when the message reports anything but a passed check.</summary>
        public bool IsTrue()
        {
            return rtnResut != CheckConst.CHECK_PASSED;
        }
    }

    /// <summary>
    /// The queue the host serves at ipc://PRODUCT_NAME_EN/ChannelQueue; the program sends each
    /// result into it and the host takes them out in order.
    /// </summary>
    public class ChannelQueue : MarshalByRefObject
    {
        /// <summary>
        /// A concurrent queue, because remoting can deliver SendQueueMsg on its own threads while
        /// the host is polling TryReceiveQueueMsg.
        /// </summary>
        private readonly ConcurrentQueue<KeyValuePair<string, IpcMsg>> queue = new ConcurrentQueue<KeyValuePair<string, IpcMsg>>();

        /// <summary>
        /// The key travels alongside the message. The host prints it first, but the queue gives it
        /// no meaning of its own.
        /// </summary>
        public void SendQueueMsg(KeyValuePair<string, IpcMsg> msg)
        {
            queue.Enqueue(msg);
        }

        /// <summary>
        /// Returns false at once when the queue is empty instead of waiting, which is why the host
        /// polls it in a loop.
        /// </summary>
        public bool TryReceiveQueueMsg(out KeyValuePair<string, IpcMsg> msg)
        {
            return queue.TryDequeue(out msg);
        }

        /// <summary>The host's queue lives as long as the host does.</summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }
    }

    public static class CheckConst
    {
        /// <summary>
        /// Only CHECK_PASSED makes IsTrue return false; IsTrue treats UNPASSED and ERROR alike.
        /// </summary>
        public const string CHECK_PASSED = "PASSED";
        public const string CHECK_UNPASSED = "UNPASSED";
        public const string CHECK_ERROR = "ERROR";
        public const string IS_TRUE = "1";
    }

    public static class CheckItems
    {
        public const string INPUTUSERPIN = ".UserPin";
    }

    public enum CertType
    {
        SIGN,
        ENC
    }

    /// <summary>
    /// Message types, and check names: each check name is the short name of the class in
    /// IPCCheckServer.CheckBizlogic that runs it.
    /// </summary>
    public static class ChkName
    {
        /// <summary>
        /// The first six values are message types, not class names. From PIN_ERROR on, each value
        /// is the class name, and the constant's own name need not match it: PIN_ERROR, for
        /// example, runs CheckUserPin.
        /// </summary>
        public const string END_CHECK = "END_CHECK";
        public const string EXCEPTION = "EXCEPTION";
        public const string ACCOUNT_CERT_DETECT = "ACCOUNT_CERT_DETECT";
        public const string GET_CHECK_ITEM = "GET_CHECK_ITEM";
        public const string USER_CA_DEVICENUM = "USER_CA_DEVICENUM";
        public const string USER_MCA_UUID = "USER_MCA_UUID";

        public const string PIN_ERROR = "CheckUserPin";
        public const string OS_EXIST = "CheckSysVersion";
        public const string CSP_DETECT = "CheckUnitInit";
        public const string CSP_SECURITY_ENABLE = "FIPSCheck";
        public const string OS_INSTALL_ACTIVE = "WebSafeSet";
        public const string OS_RECORD_USE = "CheckAddWebSite";
        public const string CSP_HW_EXIST = "CheckKeyControl";
        public const string CSP_HW_CERT = "CheckInitCheck";
        public const string SIGN_DETECT = "CountOfSignature";
        public const string SIGN_DETECT_NONE = "CheckSignData";
        public const string SIGNET_SERVICE = "CheckPaintService";
        public const string ANTIVIRUSSOFT_INSTALL = "AntiVirusInstall";
        public const string ANTIVIRUSSOFT_REALTIME = "AntiVirusRealTime";
        public const string ANTIVIRUSSOFT_LATEST = "AntiVirusLatest";
        public const string CA_SIGN_ARITHMETIC = "CheckEncrypt";
        public const string CA_SERVICE_ENABLE = "CheckCAProjectNum";
        public const string CA_SERVICE_AUTOBOOT = "CAServiceAutoBoot";
        public const string PLUGIN_INSTALL = "CheckSignnatureControl";
        public const string CA_DOG_SERVICE_AUTOBOOT = "CADogServiceAutoBoot";
        public const string PLUGIN_EXIST = "PluginExist";
        public const string ENGINE_COMPLETE = "CoreDllCheck";
        public const string PLUGIN_COMPLETE = "CheckDecryptControl";
        public const string ENGINE_EXIST = "EngineExist";
        public const string CERT_FILE = "CheckFramework";
        public const string CA_STORE_EXIST = "CheckControl";
        public const string APPDATE_PATH = "CheckAlvorioCaDotNetVersion";
        public const string REMOTECONTROL_INSTALL = "RemoteControlCheck";
        public const string OS_TRIGGLER = "AutoRunCheck";
        public const string CDROM_INSTALL = "CDRomCheck";
        public const string USB_READ = "UsbReadCheck";
        public const string CRYPTOX_INSTALL = "CheckNSRgeistered";
        public const string CRYPTOX_REIGSTRY_STATUS = "CheckIEVersion_mpca";
        public const string CRYPTOX_CODEBAS_SET = "BigFileUpOCXOpen";
        public const string CRYPTOX_DECRYPT = "MobileCertCheck";
    }
}
