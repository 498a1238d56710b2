/*
 * Holds the settings for the whole terminal as a Device: units, language, logging, network
 * address, storage folder, permission levels and many job-handling flags. Init sets the defaults,
 * several of them from OemSettings.Current. Load(Serializer) then overlays each value from the
 * file, falling back to a default when a key is missing. Load(string) saves the file straight back
 * after a successful read, so missing keys get written with their defaults. ModifyForXP replaces
 * the address and storage folder with values found on the running machine.
 */
#region Using

using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Reflection;
using System.Xml;

using Tsg.Utilities;
using TSGCompact.UI.CE;

#endregion

namespace TIPSSystem.Configuration
{
    public class TipsConfig : Device
    {
        /// <summary>
        /// Set only by Load and ModifyForXP, and null until one of them runs. Save(Serializer)
        /// calls ToString on it.
        /// </summary>
        IPAddress m_ipAddress;
        MACAddress m_MACAddress;
        /// <summary>
        /// Created empty by the constructor; the Load and Save here neither read nor write it.
        /// </summary>
        List<LineConfig> m_lineConfigs;
        SystemUnit m_systemUnit;
        PrintSpeedDisplayUnit m_printSpeedDisplayUnit;

        bool m_automaticFirmwareUpdate;
        LogType m_debugLogType;

        /// <summary>
        /// Init sets "Unknown", but Load falls back to an empty string when the key is absent.
        /// </summary>
        String m_softwareVersion;

        String m_userStorageFolder;
        bool m_disablePenTestErrors;
        bool m_disablePenTestWarnings;
        
        /// <summary>
        /// Init makes a one-entry list, and each Load replaces it with a new list.
        /// </summary>
        List<String> m_supportedLanguages;
        String m_language;

        #region Properties

        /// <summary>
        /// Keyed by element. Init seeds five entries, and Load replaces only those that appear in
        /// the file.
        /// </summary>
        public Dictionary<PermissionElement, PermissionElementConfig> Permissions { get; set; }

        public List<LineConfig> LineConfigs
        {
            get
            {
                return m_lineConfigs;
            }
        }

        public SystemUnit SystemUnit
        {
            get { return m_systemUnit; }
            set { m_systemUnit = value; }
        }

        public PrintSpeedDisplayUnit PrintSpeedDisplayUnit
        {
            get { return m_printSpeedDisplayUnit; }
            set { m_printSpeedDisplayUnit = value; }
        }

        public IPAddress IPAddress
        {
            get { return m_ipAddress; }
        }

        public MACAddress MACAddress {
            get { return m_MACAddress; }
            set { m_MACAddress = value; }
        }
        
        public bool AutomaticFirmwareUpdate
        {
            get { return m_automaticFirmwareUpdate; }
            set { m_automaticFirmwareUpdate = value; }
        }

        public LogType DebugLogType
        {
            get { return m_debugLogType; }
            set { m_debugLogType = value; }
        }

        public String SoftwareVersion
        {
            get { return m_softwareVersion; }
            set { m_softwareVersion = value; }
        }

        public bool DisablePenTestErrors
        {
            get { return m_disablePenTestErrors; }
            set { m_disablePenTestErrors = value; }
        }

        public bool DisablePenTestWarnings
        {
            get { return m_disablePenTestWarnings; }
            set { m_disablePenTestWarnings = value; }
        }

        public String UserStorageFolder
        {
            get { return m_userStorageFolder; }
            set { m_userStorageFolder = value; }
        }

        public List<String> SupportedLanguages
        {
            get { return m_supportedLanguages; }
        }

        public String Language
        {
            get { return m_language; }
            set { m_language = value; }
        }

        /// <summary>
        /// Changed only by Load; 5000 is both the Init value and the fallback.
        /// </summary>
        public int SimpleIpsKeepAlivePeriod
        {
            get;
            private set;
        }

        public bool DisableEncoderMismatchError { get; set; }

        public bool DebugLogAutoSave { get; set; }
        public bool HideDDErrors { get; set; }
        public bool StopOnDataUnderrun { get; set; }
        public bool IndependentEncoderAndSensor { get; set; }
        public bool SaveUserEnteredData { get; set; }

        public bool EnableMultiLineButtons { get; set; }
        public bool StopOnPenIdMisread { get; set; }
        public bool DisableOnScreenKeyboard { get; set; }
        public bool EnableImagePreview { get; set; }
        public string Priority { get; set; }

        public bool AutoLoadLastJob { get; set; }
        public bool AutoStartPrintLastJob { get; set; }
        public bool UnloadJobWhenCompleted { get; set; }

        #endregion


        #region Public Methods

        public TipsConfig()
        {
            Init();
            m_lineConfigs = new List<LineConfig>();
        }

        /// <summary>
        /// The defaults here do not all match Load's fallbacks. Language is "English" here but
        /// comes from OemSettings when the key is missing, and unit defaults are fixed here but
        /// OEM-driven in Load.
        /// </summary>
        void Init()
        {
            m_systemUnit = TIPSSystem.SystemUnit.Imperial;
            m_printSpeedDisplayUnit = TIPSSystem.PrintSpeedDisplayUnit.InchesPerSecond;
            m_automaticFirmwareUpdate = true;
            m_debugLogType = LogType.PerJob;

            m_softwareVersion = "Unknown";
            m_disablePenTestErrors = OemSettings.Current.DefaultDisablePenTestErrors;
            m_disablePenTestWarnings = OemSettings.Current.DefaultDisablePenTestWarnings;

            m_language = "English";
            m_supportedLanguages = new List<string>();
            m_supportedLanguages.Add(m_language);

            m_MACAddress = MACAddress.Empty;

            SimpleIpsKeepAlivePeriod = 5000;

            DisableEncoderMismatchError = false;

            Permissions = new Dictionary<PermissionElement, PermissionElementConfig>();
            // Each entry's Element repeats its key, and Save writes only the values, so the two
            // must agree.
            Permissions[PermissionElement.DateTime] = new PermissionElementConfig() { Element = PermissionElement.DateTime, Level = PermissionLevel.Operator };
            Permissions[PermissionElement.PenAlignment] = new PermissionElementConfig() { Element = PermissionElement.PenAlignment, Level = PermissionLevel.Technician };
            Permissions[PermissionElement.LoadJob] = new PermissionElementConfig() { Element = PermissionElement.LoadJob, Level = PermissionLevel.Operator };
            Permissions[PermissionElement.LoadAllJobs] = new PermissionElementConfig() { Element = PermissionElement.LoadAllJobs, Level = PermissionLevel.Operator };
            Permissions[PermissionElement.Counter] = new PermissionElementConfig() { Element = PermissionElement.Counter, Level = PermissionLevel.Technician };

            DebugLogAutoSave = false;
            HideDDErrors = false;
            StopOnDataUnderrun = false;
            IndependentEncoderAndSensor = false;
            SaveUserEnteredData = false;
            EnableMultiLineButtons = false;
            StopOnPenIdMisread = false;
            DisableOnScreenKeyboard = false;
            EnableImagePreview = false;
            Priority = "High";

            AutoLoadLastJob = false;
            AutoStartPrintLastJob = false;
            UnloadJobWhenCompleted = false;

            // Name belongs to the Device base class.
            Name = OemSettings.Current.DefaultUIName;
        }

        public void Load(String configFile)
        {
            try
            {
                Serializer serializer = new Serializer(configFile, "configuration", false);
                Load(serializer);

                // Runs only after a successful read. It writes back the keys that were absent so
                // the file holds every current setting.
                Save(configFile);
            }
            catch (XmlException xmlex)
            {
                // On an XML error the file is handed to TryToSaveInvalidFile and is not rewritten.
                // Fields assigned before the failure keep their new values.
                Miscellaneous.TryToSaveInvalidFile(configFile, xmlex, "TIPSConfiguration");
            }
            catch (Exception ex)
            {
                CustomMessageBox.Show(String.Format(Properties.Resources.ConfigurationLoadError, ex.Message));
            }
        }
        
        public void Save(String configFile)
        {
            try
            {
                Serializer serializer = new Serializer(configFile, "configuration");
                Save(serializer);
                serializer.Save();
            }
            catch (Exception ex)
            {
                CustomMessageBox.Show(String.Format(Properties.Resources.ConfigurationSaveError, ex.Message));
            }
        }
        
        #endregion

        #region ISerialize Implementation

        public override void Load(Serializer serializer)
        {
            // Base Device fields are read before this class's own keys; Save keeps the same order.
            base.Load(serializer);

            m_systemUnit = (SystemUnit)serializer.Read("systemUnit", OemSettings.Current.DefaultSystemUnit, typeof(SystemUnit));
            m_printSpeedDisplayUnit = (PrintSpeedDisplayUnit)serializer.Read("printSpeedDisplayUnit", OemSettings.Current.DefaultPrintSpeedDisplayUnit, typeof(PrintSpeedDisplayUnit));
            m_automaticFirmwareUpdate = serializer.Read("automaticFirmwareUpdate", true);
            // The name is parsed case-insensitively, so "perjob" is accepted. An unknown name
            // throws ArgumentException, which Load(string) catches and shows.
            m_debugLogType = (LogType)Enum.Parse(typeof(LogType), serializer.Read("debugLogType", LogType.PerJob.ToString()), true);
            m_softwareVersion = serializer.Read("softwareVersion", "");
            m_disablePenTestErrors = serializer.Read("disablePenTestErrors", OemSettings.Current.DefaultDisablePenTestErrors);
            m_disablePenTestWarnings = serializer.Read("disablePenTestWarnings", OemSettings.Current.DefaultDisablePenTestWarnings);
            // GetUserStorageFolder is called on every load, even when the key is present, because
            // the argument is evaluated before Read.
            m_userStorageFolder = serializer.Read("userStorageFolder", Utils.GetUserStorageFolder());

            m_language = serializer.Read("language", OemSettings.Current.DefaultLanguage);
            m_supportedLanguages = new List<string>();
            // With multiple-language support the list comes from a comma-separated value, so
            // "English,Chinese (Simplified)" gives two entries. Parts are not trimmed, so
            // "English, German" stores " German" with a leading space. Without that support the
            // list holds only the current language.
            if (OemSettings.Current.SupportMultipleLanguages)
            {
                String strLanguages = serializer.Read("supportedLanguages", "English,Chinese (Simplified)");
                String[] items = strLanguages.Split(',');
                m_supportedLanguages.AddRange(items);
            }
            else
            {
                m_supportedLanguages.Add(m_language);
            }

            String strIpAddress = serializer.Read("ipAddress", IPAddress.None.ToString());
            m_ipAddress = IPAddress.Parse(strIpAddress);

            SimpleIpsKeepAlivePeriod = serializer.Read("SimpleIpsKeepAlivePeriod", 5000);

            DisableEncoderMismatchError = serializer.Read("DisableEncoderMismatchError", false);

            DebugLogAutoSave = serializer.Read("DebugLogAutoSave", false);
            HideDDErrors = serializer.Read("HideDDErrors", false);
            StopOnDataUnderrun = serializer.Read("StopOnDataUnderrun", false);
            IndependentEncoderAndSensor = serializer.Read("IndependentEncoderAndSensor", false);
            SaveUserEnteredData = serializer.Read("SaveUserEnteredData", false);
            EnableMultiLineButtons = serializer.Read("EnableMultiLineButtons", false);
            StopOnPenIdMisread = serializer.Read("StopOnPenIdMisread", false);
            DisableOnScreenKeyboard = serializer.Read("DisableOnScreenKeyboard", false);
            EnableImagePreview = serializer.Read("EnableImagePreview", false);
            Priority = serializer.Read("Priority", "High");
            AutoLoadLastJob = serializer.Read("AutoLoadLastJob", false);
            AutoStartPrintLastJob = serializer.Read("AutoStartPrintLastJob", false);
            UnloadJobWhenCompleted = serializer.Read("UnloadJobWhenCompleted", false);

            // The section is optional. Each loaded entry overrides the default for its Element,
            // and with duplicates the last one wins.
            if (serializer.IsSectionExists("Permissions"))
            {
                ArrayList arrPermissions = serializer.ReadCollection("Permissions", "Permission", typeof(PermissionElementConfig));
                foreach (PermissionElementConfig pec in arrPermissions)
                {
                    Permissions[pec.Element] = pec;
                }
            }
        }
        
        public override void Save(Serializer serializer)
        {
            base.Save(serializer);

            serializer.Write("ipAddress", m_ipAddress.ToString());
            serializer.Write("systemUnit", m_systemUnit.ToString());
            serializer.Write("printSpeedDisplayUnit", m_printSpeedDisplayUnit.ToString());
            serializer.Write("automaticFirmwareUpdate", m_automaticFirmwareUpdate);
            serializer.Write("debugLogType", m_debugLogType.ToString());
            serializer.Write("softwareVersion", m_softwareVersion);
            serializer.Write("disablePenTestErrors", m_disablePenTestErrors);
            serializer.Write("disablePenTestWarnings", m_disablePenTestWarnings);
            serializer.Write("userStorageFolder", m_userStorageFolder);
            serializer.Write("language", m_language);

            // A language name that contains a comma would split into two entries on the next load.
            String strLanguages = String.Join(",", m_supportedLanguages.ToArray());
            serializer.Write("supportedLanguages", strLanguages);

            serializer.Write("SimpleIpsKeepAlivePeriod", SimpleIpsKeepAlivePeriod);

            serializer.Write("DisableEncoderMismatchError", DisableEncoderMismatchError);

            serializer.WriteCollection("Permissions", "Permission", Permissions.Values.GetEnumerator());

            serializer.Write("DebugLogAutoSave", DebugLogAutoSave);
            serializer.Write("HideDDErrors", HideDDErrors);
            serializer.Write("StopOnDataUnderrun", StopOnDataUnderrun);
            serializer.Write("IndependentEncoderAndSensor", IndependentEncoderAndSensor);
            serializer.Write("SaveUserEnteredData", SaveUserEnteredData);
            serializer.Write("EnableMultiLineButtons", EnableMultiLineButtons);
            serializer.Write("StopOnPenIdMisread", StopOnPenIdMisread);
            serializer.Write("DisableOnScreenKeyboard", DisableOnScreenKeyboard);
            serializer.Write("EnableImagePreview", EnableImagePreview);
            serializer.Write("Priority", Priority);
            serializer.Write("AutoLoadLastJob", AutoLoadLastJob);
            serializer.Write("AutoStartPrintLastJob", AutoStartPrintLastJob);
            serializer.Write("UnloadJobWhenCompleted", UnloadJobWhenCompleted);
        }

        /// <summary>
        /// Picks the first address of the local host that is not IPv6, not loopback and not the one
        /// literal address excluded in the code. It leaves None when nothing qualifies.
        /// </summary>
        public void ModifyForXP()
        {
            string strHostName = System.Net.Dns.GetHostName();
            System.Net.IPHostEntry ipEntry = System.Net.Dns.GetHostEntry(strHostName);
            // Reset before the scan so that a failed search cannot keep a previous address.
            m_ipAddress = System.Net.IPAddress.None;
            foreach (System.Net.IPAddress addr in ipEntry.AddressList)
            {
                if (addr.AddressFamily != System.Net.Sockets.AddressFamily.InterNetworkV6 &&
                    !System.Net.IPAddress.IsLoopback(addr) && 
                    addr.ToString() != "192.168.55.101")
                {
                    m_ipAddress = addr;
                    break;
                }
            }

            Module[] modules = Assembly.GetExecutingAssembly().GetModules();
            // Takes the folder of the first module's file, steps up one level and appends "Storage
            // Card\". For example, C:\App\bin\TIPS.exe gives C:\App\bin, then C:\App, then
            // C:\App\Storage Card\.
            m_userStorageFolder = System.IO.Path.GetDirectoryName(modules[0].FullyQualifiedName);
            m_userStorageFolder = System.IO.Path.GetDirectoryName(m_userStorageFolder);
            m_userStorageFolder = System.IO.Path.Combine(m_userStorageFolder, "Storage Card\\");
        }
        #endregion
    }
}
