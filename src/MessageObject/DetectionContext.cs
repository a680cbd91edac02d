/*
 * Holds the program's settings in one lazily created instance: the first use of Instance builds it
 * from the ini, and every later use returns that same object. The constructor copies each [Config]
 * and [MP_CESAP] key into a field and splits the comma-list keys into lists. It keeps the
 * Controls, CheckControls and Versions sections whole, so edits to the file after that first load
 * are not seen.
 */
using System.Collections.Generic;
using System.Linq;
using log4net;
using log4net.Core;

namespace MessageObject
{
    /// <summary>
    /// Every setting the program reads, loaded once from the settings ini beside the exe: plain
    /// values from [Config], the mobile certificate from [MP_CESAP], and the sections Controls,
    /// CheckControls and Versions as dictionaries.
    /// </summary>
    public class DetectionContext
    {
        private static DetectionContext m_Instance;

        public static DetectionContext Instance
        {
            get
            {
                if (m_Instance == null)
                    m_Instance = new DetectionContext(new Ini());
                return m_Instance;
            }
        }

        public string CAType, CSPName, KeyType, LicenseKey, OperatorCode, PRODUCT_NAME_EN, TOOL_NAME;
        public string HasControl, HasSign, SpecialCerts, SpecialControls, SignatureName, SignatureCheckType;
        public string OcxVersion, OcxVersionFileName, FormPrintVer, DocHandlerDllVer, RootCA, NtpServer;
        public string MP_ServerURL, MobileCertEnc, MobileCertSign;
        public List<string> AddressList, NoCheckDes_CN;
        public Dictionary<string, string> Controls, CheckControls, Versions;
        public Level LogLevel;

        private DetectionContext(Ini ini)
        {
            // Each GetSection call reads the file again. An absent section yields an empty
            // dictionary, so every field below still gets a value.
            Dictionary<string, string> config = ini.GetSection("Config");
            CAType = Get(config, "CAType");
            CSPName = Get(config, "CSPName");
            KeyType = Get(config, "KeyType");
            LicenseKey = Get(config, "LicenseKey");
            OperatorCode = Get(config, "OperatorCode");
            PRODUCT_NAME_EN = Get(config, "PRODUCT_NAME_EN");
            TOOL_NAME = Get(config, "TOOL_NAME");
            HasControl = Get(config, "HasControl");
            HasSign = Get(config, "HasSign");
            SpecialCerts = Get(config, "SpecialCerts");
            SpecialControls = Get(config, "SpecialControls");
            SignatureName = Get(config, "SignatureName");
            SignatureCheckType = Get(config, "SignatureCheckType");
            OcxVersion = Get(config, "OcxVersion");
            OcxVersionFileName = Get(config, "OcxVersionFileName");
            FormPrintVer = Get(config, "FormPrintVer");
            DocHandlerDllVer = Get(config, "DocHandlerDllVer");
            RootCA = Get(config, "RootCA");
            NtpServer = Get(config, "NtpServer");
            AddressList = CommaList(Get(config, "AddressList"));
            NoCheckDes_CN = CommaList(Get(config, "NoCheckDes_CN"));
            // An absent LogLevel key gives an empty name. The ?? falls back to Info when the
            // repository's level map has no level of that name.
            LogLevel = LogManager.GetRepository().LevelMap[Get(config, "LogLevel")] ?? Level.Info;
            Dictionary<string, string> mobile = ini.GetSection("MP_CESAP");
            MP_ServerURL = Get(mobile, "MP_ServerURL");
            MobileCertEnc = Get(mobile, "MobileCertEnc");
            MobileCertSign = Get(mobile, "MobileCertSign");
            // Callers index these dictionaries directly, for example Controls["CA狗服务"], so a key
            // missing from the section throws KeyNotFoundException rather than giving an empty
            // value.
            Controls = ini.GetSection("Controls");
            CheckControls = ini.GetSection("CheckControls");
            Versions = ini.GetSection("Versions");
        }

        private static string Get(Dictionary<string, string> section, string key)
        {
            string value;
            // Missing keys become an empty string rather than null, so the fields and CommaList
            // never see null from here.
            return section.TryGetValue(key, out value) ? value : "";
        }

        /// <summary>The trimmed, non-empty entries of a comma-separated setting.</summary>
        public static List<string> CommaList(string commaList)
        {
            // For example " a, ,b," gives ["a", "b"], and an empty setting gives an empty list.
            return commaList.Split(',').Select(s => s.Trim()).Where(s => s != "").ToList();
        }

        /// <summary>
        /// Whether a check item is run and listed: false only when isCheck is set and the item is
        /// one of NoCheckDes_CN.
        /// </summary>
        public static bool IsCheckDes_CN(bool isCheck, string name)
        {
            // With isCheck false every item is kept, whatever the list holds. The name must match
            // an entry exactly, case included, because List.Contains uses string equality.
            return !(isCheck && Instance.NoCheckDes_CN.Contains(name));
        }
    }
}
