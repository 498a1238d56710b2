/*
 * Holds one process-wide set of OEM branding and feature settings, and lets callers read them
 * through read-only properties. CreateInstance builds the single object and then loads an XML file
 * named custom.config from the given folder; CreateDefaultInstance builds it without loading.
 * Either one must run before Current is used. The constructor always fills every field with
 * built-in defaults first. Load then overwrites them from the file. If the file is missing or any
 * value fails to read, the built-in defaults are applied again, so callers always see a complete
 * set of values. Save writes the same values back as a LookAndFeel/Parameters XML document.
 */
using System;
using System.Globalization;
using System.IO;
using System.Xml;
using System.Drawing;
using TSGCompact.UI.CE;
using TIPSSystem.Properties;

namespace TIPSSystem.Configuration
{
    public class OemSettings
    {
        #region Constants

        /// <summary>
        /// Each member's ToString() is used as an XML element name under Parameters, in both Load
        /// and Save. Renaming a member therefore changes the tag the file must contain, and
        /// existing files would then fail to load.
        /// </summary>
        private enum ConfigXml
        {
            MaxLines,
            MaxJetEngines,
            DefaultLanguage,
            DefaultSystemUnit,
            DefaultPrintSpeedDisplayUnit,
            DefaultDisablePenTestErrors,
            DefaultDisablePenTestWarnings,
            DefaultUIName,
            DefaultDriveVoltage,
            DefaultPassword,
            JetEngineLabel,
            JetEngineShortLabel,
            ProductName,
            Address,
            SupportInfo,
            AllowToEditPenGroups,
            SupportBulkInk,
            SupportPrintControllerOnly,
            SupportDoubleSpeedPrinting,
            SupportExternalIO,
            SupportSensorEncoderMode,
            SupportPowerUpDelay,
            SupportAlignPensInTechModeOnly,
            MaxEncoderSpeedAllowed,
            StorageRootFolder,
            CEProductInstallFolder,
            SupportAutoGenerateSensorMode,
            SupportAutoEncoderMode,
            ShowIPAddress,
            AllowToExportConfiguration,
            SupportMultipleLanguages,
            ShowDefaultPenMounting,
            DefaultInkSupplyType,
            ShowIOConfiguration,
            ShowDriveParameters,
            ShowOutputStatus,
            DefaultDriveParametersLabel,
            DefaultPageSyncChecking,
            SplashImage,
            BackgroundImage,
            Icon,
            IpsSolo
        }

        /// <summary>
        /// File name only. It is joined to the folder given at creation by GetCustomConfigFilePath,
        /// Load and Save.
        /// </summary>
        private const string ConfigFile = "custom.config";

        #endregion

        #region Members

        /// <summary>
        /// The single shared instance. It is null until CreateInstance or CreateDefaultInstance
        /// runs, and it is never replaced after that.
        /// </summary>
        private static OemSettings m_oemSettings;
        /// <summary>
        /// Folder that holds the config file. CreateDefaultInstance sets it to an empty string, so
        /// Path.Combine then gives the bare file name, which is resolved against the working
        /// directory.
        /// </summary>
        private string _folderName;

        /// <summary>
        /// Set only by the defaults methods. Load never reads an Oem tag, so after construction
        /// this stays whatever InitializeToDorridexDefaults assigned.
        /// </summary>
        private Oem m_oem;
        private int m_maxLines;
        private int m_maxJetEngines;
        private string m_defaultLanguage;
        private SystemUnit m_defaultSystemUnit;
        private PrintSpeedDisplayUnit m_defaultPrintSpeedDisplayUnit;
        private bool m_defaultDisablePenTestErrors;
        private bool m_defaultDisablePenTestWarnings;
        private string m_defaultUIName;
        private string m_productName = string.Empty;
        private float m_defaultDriveVoltage;
        private string m_defaultPassword;
        private string m_jetEngineLabel;
        private string m_jetEngineShortLabel;
        private bool m_allowToEditPenGroups;
        private bool m_supportBulkInk;
        private bool m_supportPrintControllerOnly;
        private bool m_supportDoubleSpeedPrinting;
        private bool m_supportExternalIO;
        private bool m_supportSensorSensorEncoderMode;
        private bool m_supportPowerUpDelay;
        private double m_maxEncoderSpeedAllowed;
        private string m_storageRootFolder;
        private string m_ceProductInstallFolder;
        private bool m_supportAutoGenerateSensorMode;
        private bool m_supportAutoEncoderMode;
        private bool m_showIPAddress;
        private bool m_allowToExportConfiguration;
        private bool m_supportMultipleLanguages;
        private bool m_showDefaultPenMounting;
        private InkSupplyType m_defaultInkSupplyType;
        private bool m_showIOConfiguration;
        private bool m_showDriveParameters;
        private string m_defaultDriveParametersLabel;
        private bool m_showOutputStatus;
        private bool m_defaultPageSyncChecking;

        #endregion

        #region Properties

        /// <summary>
        /// Only the first call does anything; later calls are ignored, even if they pass a
        /// different folder. Construction sets the defaults, and Load runs right after to overlay
        /// the file's values.
        /// </summary>
        public static void CreateInstance(string folderName)
        {
            if (m_oemSettings == null)
            {
                m_oemSettings = new OemSettings(folderName);
                m_oemSettings.Load();
            }
        }

        /// <summary>
        /// Gives an instance holding only the built-in defaults, with no file read. It does nothing
        /// if an instance already exists.
        /// </summary>
        public static void CreateDefaultInstance()
        {
            if (m_oemSettings == null)
            {

                m_oemSettings = new OemSettings(string.Empty);
            }
        }

        /// <summary>
        /// Throws ApplicationException until one of the two Create methods has run, so startup code
        /// must call one of them before any settings are read.
        /// </summary>
        public static OemSettings Current
        {
            get
            {
                if (m_oemSettings == null)
                {
                    throw new ApplicationException("OemSettings should be initialized first");
                }
                return m_oemSettings;
            }
        }

        /// <summary>
        /// The XML file cannot change this value, so branches on it, such as GetDefaultLineName,
        /// follow the built-in default.
        /// </summary>
        public Oem Oem
        {
            get
            {
                return m_oem;
            }
        }

        public int MaxLines
        {
            get
            {
                return m_maxLines;
            }
        }

        public int MaxJetEngines
        {
            get
            {
                return m_maxJetEngines;
            }
        }

        public string DefaultLanguage
        {
            get
            {
                return m_defaultLanguage;
            }
        }

        public SystemUnit DefaultSystemUnit
        {
            get
            {
                return m_defaultSystemUnit;
            }
        }

        public PrintSpeedDisplayUnit DefaultPrintSpeedDisplayUnit
        {
            get
            {
                return m_defaultPrintSpeedDisplayUnit;
            }
        }

        public bool DefaultDisablePenTestErrors
        {
            get
            {
                return m_defaultDisablePenTestErrors;
            }
        }

        public bool DefaultDisablePenTestWarnings
        {
            get
            {
                return m_defaultDisablePenTestWarnings;
            }
        }

        public string DefaultUIName
        {
            get
            {
                return m_defaultUIName;
            }
        }

        public string ProductName
        {
            get
            {
                return m_productName;
            }
        }

        /// <summary>
        /// Read from the file with the invariant culture, so a value such as "10.6" gives 10.6
        /// whatever the device's regional settings are.
        /// </summary>
        public float DefaultDriveVoltage
        {
            get
            {
                return m_defaultDriveVoltage;
            }
        }

        public string DefaultPassword
        {
            get
            {
                return m_defaultPassword;
            }
        }

        public string JetEngineLabel
        {
            get
            {
                return m_jetEngineLabel;
            }
        }

        /// <summary>
        /// A composite format string. GetJetEngineShortName fills its {0} with the engine number.
        /// </summary>
        public string JetEngineShortLabel
        {
            get
            {
                return m_jetEngineShortLabel;
            }
        }

        public bool AllowToEditPenGroups
        {
            get
            {
                return m_allowToEditPenGroups;
            }
        }

        public bool SupportBulkInk
        {
            get
            {
                return m_supportBulkInk;
            }
        }

        public bool SupportPrintControllerOnly
        {
            get
            {
                return m_supportPrintControllerOnly;
            }
        }

        public bool SupportDoubleSpeedPrinting
        {
            get
            {
                return m_supportDoubleSpeedPrinting;
            }
        }

        public bool SupportExternalIO
        {
            get
            {
                return m_supportExternalIO;
            }
        }


        public bool SupportSensorSensorEncoderMode
        {
            get
            {
                return m_supportSensorSensorEncoderMode;
            }
        }

        public bool SupportPowerUpDelay
        {
            get
            {
                return m_supportPowerUpDelay;
            }
        }

        /// <summary>
        /// Parsed with the invariant culture, like the drive voltage. The built-in default is 15.0.
        /// </summary>
        public double MaxEncoderSpeedAllowed
        {
            get
            {
                return m_maxEncoderSpeedAllowed;
            }
        }

        public string StorageRootFolder
        {
            get
            {
                return m_storageRootFolder;
            }
        }

        public string CEProductInstallFolder
        {
            get
            {
                return m_ceProductInstallFolder;
            }
        }

        public bool SupportAutoGenerateSensorMode
        {
            get
            {
                return m_supportAutoGenerateSensorMode;
            }
        }

        public bool SupportAutoEncoderMode
        {
            get
            {
                return m_supportAutoEncoderMode;
            }
        }


        public bool ShowIPAddress
        {
            get
            {
                return m_showIPAddress;
            }
        }

        public bool AllowToExportConfiguration
        {
            get
            {
                return m_allowToExportConfiguration;
            }
        }       

        public bool SupportMultipleLanguages
        {
            get
            {
                return m_supportMultipleLanguages;
            }
        }

        public bool ShowDefaultPenMounting
        {
            get
            {
                return m_showDefaultPenMounting;
            }
        }

        public InkSupplyType DefaultInkSupplyType
        {
            get
            {
                return m_defaultInkSupplyType;
            }
        }

        public bool ShowIOConfiguration
        {
            get
            {
                return m_showIOConfiguration;
            }
        }

        public bool ShowDriveParameters
        {
            get
            {
                return m_showDriveParameters;
            }
        }

        /// <summary>
        /// Empty string by default. Load replaces it with the tag's inner text, which may also be
        /// empty.
        /// </summary>
        public string DefaultDriveParametersLabel
        {
            get { return m_defaultDriveParametersLabel; }
        }

        public bool ShowOutputStatus
        {
            get
            {
                return m_showOutputStatus;
            }
        }

        public bool DefaultPageSyncChecking
        {
            get
            {
                return m_defaultPageSyncChecking;
            }
        }

        /// <summary>
        /// Null unless Load decoded it from the file. The defaults methods never set this or the
        /// two image properties below, and the public setters let other code replace them.
        /// </summary>
        public Bitmap SplashImage { get; set; }

        public Bitmap BackgroundImage { get; set; }

        public Icon Icon { get; set; }

        /// <summary>
        /// Set by the defaults method or by Load. Only this class can change it.
        /// </summary>
        public string Address { get; private set; }        

        public string SupportInfo { get; private set; }

        /// <summary>
        /// Unlike the other values, a missing IpsSolo tag does not fail the load; it reads as
        /// false.
        /// </summary>
        public bool IpsSolo { get; private set; }
        #endregion

        #region Methods


        /// <summary>
        /// Private, so the only way in is through the static Create methods. Initialize runs here,
        /// so every field has a value before Load starts.
        /// </summary>
        private OemSettings(string folderName)
        {
            _folderName = folderName;
            Initialize();
        }

        /// <summary>
        /// All construction paths end up with the DorriDex defaults. The method below is not called
        /// from here.
        /// </summary>
        private void Initialize()
        {
            InitializeToDorridexDefaults();
        }

        /// <summary>
        /// An alternative profile. It allows one line and two engines, uses metric units and meters
        /// per minute, disables pen-test errors and warnings, caps encoder speed at 13.2, and turns
        /// off most optional features. It leaves Address, SupportInfo and IpsSolo unchanged.
        /// </summary>
        private void InitializeToHPDefaults()
        {
            m_oem = Oem.HP;
            m_maxLines = 1;
            m_maxJetEngines = 2;
            m_defaultLanguage = "Chinese (Simplified)";
            m_defaultSystemUnit = SystemUnit.Metric;
            m_defaultPrintSpeedDisplayUnit = PrintSpeedDisplayUnit.MetersPerMinute;
            m_defaultDisablePenTestErrors = true;
            m_defaultDisablePenTestWarnings = true;
            m_defaultUIName = "HP UI";
            m_defaultDriveVoltage = 11.0f;
            m_defaultPassword = "<oem-default-password>";
            m_jetEngineLabel = Resources.PrintEngineLabel;
            m_jetEngineShortLabel = Resources.PrintEngineShortName;
            m_productName = Resources.ProductNameHP;
            m_allowToEditPenGroups = false;
            m_supportBulkInk = false;
            m_supportPrintControllerOnly = true;
            m_supportDoubleSpeedPrinting = false;
            m_supportExternalIO  = false;
            m_supportSensorSensorEncoderMode = false;
            m_supportPowerUpDelay = false;
            m_maxEncoderSpeedAllowed = 13.2;
            m_storageRootFolder = "ICoder\\";
            m_ceProductInstallFolder = "\\harddisk\\ICoder UI\\";
            m_supportAutoGenerateSensorMode = false;
            m_supportAutoEncoderMode = false;
            m_showIPAddress = true;
            m_allowToExportConfiguration = true;
            m_supportMultipleLanguages = true;
            m_showDefaultPenMounting = true;
            m_defaultInkSupplyType = InkSupplyType.Cartridge;
            m_showIOConfiguration = true;
            m_showDriveParameters = true;
            m_showOutputStatus = true;
            m_defaultDriveParametersLabel = "";
            m_defaultPageSyncChecking = false;
        }

        /// <summary>
        /// Public, and also used as the fallback whenever Load fails. It sets every backing field
        /// plus Address, SupportInfo and IpsSolo. It does not touch SplashImage, BackgroundImage or
        /// Icon, so they keep whatever value they already had.
        /// </summary>
        public void InitializeToDorridexDefaults()
        {
            m_oem = Oem.DorriDex;
            // Up to four lines and four engines. These are the maximums exposed through MaxLines
            // and MaxJetEngines.
            m_maxLines = 4;
            m_maxJetEngines = 4;
            m_allowToEditPenGroups = true;
            m_supportSensorSensorEncoderMode = true;
            m_showIPAddress = true;
            m_showDefaultPenMounting = true;
            m_supportPowerUpDelay = true;
            m_supportDoubleSpeedPrinting = true;
            m_defaultInkSupplyType = InkSupplyType.Cartridge;
            m_showIOConfiguration = true;
            m_supportPrintControllerOnly = false;
            m_defaultDriveParametersLabel = "";
            m_showOutputStatus = true;
            m_defaultDisablePenTestErrors = false;
            m_defaultDisablePenTestWarnings = false;
            m_defaultPageSyncChecking = false;
            m_defaultUIName = "Fabrikam IPS UI";
            m_allowToExportConfiguration = true;
            m_showDriveParameters = true;
            m_supportMultipleLanguages = false;
            m_defaultLanguage = "English";
            m_defaultSystemUnit = SystemUnit.Imperial;
            m_defaultPrintSpeedDisplayUnit = PrintSpeedDisplayUnit.InchesPerSecond;
            m_defaultDriveVoltage = 10.6f;
            m_defaultPassword = "<default-password>";
            // Labels and product name come from the resource file, so they follow the resource
            // culture in use when this runs.
            m_jetEngineLabel = Resources.JetEngineLabel;
            m_jetEngineShortLabel = Resources.JetEngineShortName;
            m_productName = Resources.ProductName;
            Address = "Fabrikam Ltd.\r\n1 Example Rd.\r\nExample City, 00000";
            SupportInfo = "Technical Support:\r\nVoice: (555) 010-0100\r\nFax: (555) 010-0101\r\nEmail: support@fabrikam.example";
            m_supportBulkInk = true;
            m_supportExternalIO  = true;
            m_maxEncoderSpeedAllowed = 15.0;
            m_storageRootFolder = "Fabrikam IPS\\";
            m_ceProductInstallFolder = "\\harddisk\\IPS Director\\";
            m_supportAutoGenerateSensorMode = true;
            m_supportAutoEncoderMode = true;
            IpsSolo = false; // Always default to false.
        }

        public string GetDefaultLineName(int lineNumber)
        {
            string name = "";

            // m_oem is only set by the defaults methods. After the usual construction it is not
            // Oem.HP, so the formatted name is returned.
            if (m_oem != Oem.HP)
            {
                name = string.Format(Resources.LineNumberLabel, lineNumber);
            }

            return name;
        }

        /// <summary>
        /// Formats the short label with the number. For example, "JE{0}" with 3 gives "JE3". A
        /// label with no placeholder returns the label unchanged. A label with unbalanced braces
        /// makes string.Format throw FormatException.
        /// </summary>
        public string GetJetEngineShortName(int jetEngineNumber)
        {
            string name = string.Format(m_jetEngineShortLabel, jetEngineNumber);

            return name;
        }

        /// <summary>
        /// Gives the same path that Load reads and Save writes.
        /// </summary>
        public string GetCustomConfigFilePath()
        {
            string customConfigFilePath = Path.Combine(_folderName, ConfigFile);
            return customConfigFilePath;
        }

        /// <summary>
        /// Overlays the file's values onto the defaults already set by the constructor. Most tags
        /// are required, and any parse error sends the whole load back to the defaults.
        /// </summary>
        private void Load()
        {
            string customConfigFilePath = Path.Combine(_folderName, ConfigFile);

            // When the file is missing, a message is shown and the defaults are reapplied, so the
            // object stays usable. Nothing is read and the images stay null.
            if (!File.Exists(customConfigFilePath))
            {
                CustomMessageBox.Show(String.Format(Resources.LoadingDefaultOemConfig, ConfigFile + "\r\nFile does not exists."));
                InitializeToDorridexDefaults();
                return;
            }

            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                XmlHelper xmlHelper = new XmlHelper();

                // The file is not read directly as XML. The string returned by
                // XmlHelper.DecryptXml is what gets parsed.
                string decryptedXml = xmlHelper.DecryptXml(customConfigFilePath, false);
                xmlDoc.LoadXml(decryptedXml);
                // Each required value goes through the two-argument GetNodeValue, which throws on
                // a missing tag. Convert.ToInt32 throws FormatException on non-numeric text. Both
                // cases are handled by the catch below.
                m_maxLines = Convert.ToInt32(GetNodeValue(xmlDoc, ConfigXml.MaxLines.ToString()));
                m_maxJetEngines = Convert.ToInt32(GetNodeValue(xmlDoc, ConfigXml.MaxJetEngines.ToString()));
                m_defaultLanguage = GetNodeValue(xmlDoc, ConfigXml.DefaultLanguage.ToString());
                // Enum.Parse is case-sensitive here and throws on an unknown name. It also accepts
                // a numeric string, such as "1", and maps it to that underlying value.
                m_defaultSystemUnit = (SystemUnit)Enum.Parse(typeof(SystemUnit), GetNodeValue(xmlDoc, ConfigXml.DefaultSystemUnit.ToString()));
                m_defaultPrintSpeedDisplayUnit = (PrintSpeedDisplayUnit)Enum.Parse(typeof(PrintSpeedDisplayUnit), GetNodeValue(xmlDoc, ConfigXml.DefaultPrintSpeedDisplayUnit.ToString()));
                // Convert.ToBoolean accepts "True" or "False" in any letter case, with surrounding
                // spaces allowed. Text such as "1" or "yes" throws FormatException.
                m_defaultDisablePenTestErrors = Convert.ToBoolean(GetNodeValue(xmlDoc, ConfigXml.DefaultDisablePenTestErrors.ToString()));
                m_defaultDisablePenTestWarnings = Convert.ToBoolean(GetNodeValue(xmlDoc, ConfigXml.DefaultDisablePenTestWarnings.ToString()));
                m_defaultUIName = GetNodeValue(xmlDoc, ConfigXml.DefaultUIName.ToString());
                // The invariant culture means the decimal separator is always a dot, whatever the
                // device locale is.
                m_defaultDriveVoltage = Convert.ToSingle(GetNodeValue(xmlDoc, ConfigXml.DefaultDriveVoltage.ToString()), CultureInfo.InvariantCulture);
                m_defaultPassword = GetNodeValue(xmlDoc, ConfigXml.DefaultPassword.ToString());
                m_jetEngineLabel = GetNodeValue(xmlDoc, ConfigXml.JetEngineLabel.ToString());
                m_jetEngineShortLabel = GetNodeValue(xmlDoc, ConfigXml.JetEngineShortLabel.ToString());
                m_productName = GetNodeValue(xmlDoc, ConfigXml.ProductName.ToString());
                // Address and SupportInfo are taken as raw inner text, so line breaks in the file
                // come through as they are written.
                Address = GetNodeValue(xmlDoc, ConfigXml.Address.ToString());
                SupportInfo = GetNodeValue(xmlDoc, ConfigXml.SupportInfo.ToString());
                m_allowToEditPenGroups = Convert.ToBoolean(GetNodeValue(xmlDoc, ConfigXml.AllowToEditPenGroups.ToString()));
                m_supportBulkInk = Convert.ToBoolean(GetNodeValue(xmlDoc, ConfigXml.SupportBulkInk.ToString()));
                m_supportPrintControllerOnly = Convert.ToBoolean(GetNodeValue(xmlDoc, ConfigXml.SupportPrintControllerOnly.ToString()));
                m_supportDoubleSpeedPrinting = Convert.ToBoolean(GetNodeValue(xmlDoc, ConfigXml.SupportDoubleSpeedPrinting.ToString()));
                m_supportExternalIO = Convert.ToBoolean(GetNodeValue(xmlDoc, ConfigXml.SupportExternalIO.ToString()));
                m_supportSensorSensorEncoderMode = Convert.ToBoolean(GetNodeValue(xmlDoc, ConfigXml.SupportSensorEncoderMode.ToString()));
                m_supportPowerUpDelay = Convert.ToBoolean(GetNodeValue(xmlDoc, ConfigXml.SupportPowerUpDelay.ToString()));
                m_maxEncoderSpeedAllowed = Convert.ToDouble(GetNodeValue(xmlDoc, ConfigXml.MaxEncoderSpeedAllowed.ToString()), CultureInfo.InvariantCulture);
                m_storageRootFolder = GetNodeValue(xmlDoc, ConfigXml.StorageRootFolder.ToString());
                m_ceProductInstallFolder = GetNodeValue(xmlDoc, ConfigXml.CEProductInstallFolder.ToString());
                m_supportAutoGenerateSensorMode = Convert.ToBoolean(GetNodeValue(xmlDoc, ConfigXml.SupportAutoGenerateSensorMode.ToString()));
                m_supportAutoEncoderMode = Convert.ToBoolean(GetNodeValue(xmlDoc, ConfigXml.SupportAutoEncoderMode.ToString()));
                m_showIPAddress = Convert.ToBoolean(GetNodeValue(xmlDoc, ConfigXml.ShowIPAddress.ToString()));
                m_allowToExportConfiguration = Convert.ToBoolean(GetNodeValue(xmlDoc, ConfigXml.AllowToExportConfiguration.ToString()));
                m_supportMultipleLanguages = Convert.ToBoolean(GetNodeValue(xmlDoc, ConfigXml.SupportMultipleLanguages.ToString()));
                m_showDefaultPenMounting = Convert.ToBoolean(GetNodeValue(xmlDoc, ConfigXml.ShowDefaultPenMounting.ToString()));
                // Fields are assigned one at a time, so a failure partway leaves earlier fields
                // loaded. The catch block then overwrites them all with the defaults.
                m_defaultInkSupplyType = (InkSupplyType)Enum.Parse(typeof(InkSupplyType), GetNodeValue(xmlDoc, ConfigXml.DefaultInkSupplyType.ToString()));
                m_showIOConfiguration = Convert.ToBoolean(GetNodeValue(xmlDoc, ConfigXml.ShowIOConfiguration.ToString()));
                m_showDriveParameters = Convert.ToBoolean(GetNodeValue(xmlDoc, ConfigXml.ShowDriveParameters.ToString()));
                m_showOutputStatus = Convert.ToBoolean(GetNodeValue(xmlDoc, ConfigXml.ShowOutputStatus.ToString()));
                m_defaultDriveParametersLabel = GetNodeValue(xmlDoc, ConfigXml.DefaultDriveParametersLabel.ToString());
                m_defaultPageSyncChecking = Convert.ToBoolean(GetNodeValue(xmlDoc, ConfigXml.DefaultPageSyncChecking.ToString()));

                // Each image tag holds base64 text. The decoded bytes are written to a new stream,
                // and the stream is rewound to position 0 so the Bitmap constructor reads from the
                // start rather than from the end, which would fail.
                MemoryStream ms = new MemoryStream();
                byte[] base64bytes = Convert.FromBase64String(GetNodeValue(xmlDoc, ConfigXml.SplashImage.ToString()));
                ms.Write(base64bytes, 0, base64bytes.Length);
                ms.Position = 0;
                // The stream is left open, as GDI+ needs the source stream for as long as a Bitmap
                // made from it lives. Invalid base64 or image data throws and falls through to the
                // catch.
                SplashImage = new Bitmap(ms);

                // A separate stream per image, so each Bitmap or Icon keeps its own backing stream
                // alive.
                ms = new MemoryStream();
                base64bytes = Convert.FromBase64String(GetNodeValue(xmlDoc, ConfigXml.BackgroundImage.ToString()));
                ms.Write(base64bytes, 0, base64bytes.Length);
                ms.Position = 0;
                BackgroundImage = new Bitmap(ms);

                ms = new MemoryStream();
                base64bytes = Convert.FromBase64String(GetNodeValue(xmlDoc, ConfigXml.Icon.ToString()));
                ms.Write(base64bytes, 0, base64bytes.Length);
                ms.Position = 0;
                // Icon decodes icon-format data from the stream. Bytes that are not an icon throw.
                Icon = new Icon(ms);

                // Uses the three-argument overload. A missing tag yields "False", which
                // Convert.ToBoolean reads as false, so older files without this tag still load.
                IpsSolo = Convert.ToBoolean( GetNodeValue( xmlDoc, ConfigXml.IpsSolo.ToString(), false.ToString()));
            }
            catch (Exception e)
            {
                // Any exception, from decryption, XML parsing, a missing tag, a bad number, a bad
                // enum, bad base64 or a bad image, is shown with its message, and the defaults are
                // restored.
                string errorMessage = string.Format(Resources.LoadingDefaultOemConfig, ConfigFile) + "\r\nERROR: " + e.Message;
                CustomMessageBox.Show(errorMessage);
                InitializeToDorridexDefaults();
            }
        }

        /// <summary>
        /// Builds a new document from scratch, with the XML declaration, then a LookAndFeel root,
        /// then one Parameters element. Each value becomes a child element in ConfigXml order. Load
        /// looks values up by name, so element order does not matter when reading.
        /// </summary>
        private void Save()
        {
            XmlHelper xmlHelper = new XmlHelper();
            
            XmlDocument xmlDoc = new XmlDocument();
            XmlDeclaration xmldecl;
            xmldecl = xmlDoc.CreateXmlDeclaration("1.0", "utf-8", null);
            XmlElement root = xmlDoc.CreateElement("LookAndFeel");
            // The declaration is inserted before the root is appended. DocumentElement is still
            // null at this point, so InsertBefore adds the declaration as the document's first
            // child.
            xmlDoc.InsertBefore(xmldecl, xmlDoc.DocumentElement);
            xmlDoc.AppendChild(root);

            XmlNode node = xmlDoc.CreateNode(XmlNodeType.Element, "Parameters", "");
            xmlDoc.DocumentElement.AppendChild(node);

            // Setup the Parameter nodes in the config file.
            SetNodeValue(xmlDoc, ConfigXml.MaxLines.ToString(), m_maxLines);
            // SetNodeValue writes value.ToString(). That gives "True" or "False" for booleans and
            // the member name for enums, which are the forms Load's Convert.ToBoolean and
            // Enum.Parse read back.
            SetNodeValue(xmlDoc, ConfigXml.MaxJetEngines.ToString(), m_maxJetEngines);
            SetNodeValue(xmlDoc, ConfigXml.DefaultLanguage.ToString(), m_defaultLanguage);
            SetNodeValue(xmlDoc, ConfigXml.DefaultSystemUnit.ToString(), m_defaultSystemUnit);
            SetNodeValue(xmlDoc, ConfigXml.DefaultPrintSpeedDisplayUnit.ToString(), m_defaultPrintSpeedDisplayUnit);
            SetNodeValue(xmlDoc, ConfigXml.DefaultDisablePenTestErrors.ToString(), m_defaultDisablePenTestErrors);
            SetNodeValue(xmlDoc, ConfigXml.DefaultDisablePenTestWarnings.ToString(), m_defaultDisablePenTestWarnings);
            SetNodeValue(xmlDoc, ConfigXml.DefaultUIName.ToString(), m_defaultUIName);
            // Float and double values are written with ToString() in the current culture, while
            // Load parses them with the invariant culture. Both use a dot only when the current
            // culture does.
            SetNodeValue(xmlDoc, ConfigXml.DefaultDriveVoltage.ToString(), m_defaultDriveVoltage);
            SetNodeValue(xmlDoc, ConfigXml.DefaultPassword.ToString(), m_defaultPassword);
            SetNodeValue(xmlDoc, ConfigXml.JetEngineLabel.ToString(), m_jetEngineLabel);
            SetNodeValue(xmlDoc, ConfigXml.JetEngineShortLabel.ToString(), m_jetEngineShortLabel);
            SetNodeValue(xmlDoc, ConfigXml.ProductName.ToString(), m_productName);
            SetNodeValue(xmlDoc, ConfigXml.Address.ToString(), Address);
            SetNodeValue(xmlDoc, ConfigXml.SupportInfo.ToString(), SupportInfo);
            SetNodeValue(xmlDoc, ConfigXml.AllowToEditPenGroups.ToString(), m_allowToEditPenGroups);
            SetNodeValue(xmlDoc, ConfigXml.SupportBulkInk.ToString(), m_supportBulkInk);
            SetNodeValue(xmlDoc, ConfigXml.SupportPrintControllerOnly.ToString(), m_supportPrintControllerOnly);
            SetNodeValue(xmlDoc, ConfigXml.SupportDoubleSpeedPrinting.ToString(), m_supportDoubleSpeedPrinting);
            SetNodeValue(xmlDoc, ConfigXml.SupportExternalIO.ToString(), m_supportExternalIO);
            SetNodeValue(xmlDoc, ConfigXml.SupportSensorEncoderMode.ToString(), m_supportSensorSensorEncoderMode);
            SetNodeValue(xmlDoc, ConfigXml.SupportPowerUpDelay.ToString(), m_supportPowerUpDelay);
            SetNodeValue(xmlDoc, ConfigXml.MaxEncoderSpeedAllowed.ToString(), m_maxEncoderSpeedAllowed);
            SetNodeValue(xmlDoc, ConfigXml.StorageRootFolder.ToString(), m_storageRootFolder);
            SetNodeValue(xmlDoc, ConfigXml.CEProductInstallFolder.ToString(), m_ceProductInstallFolder);
            SetNodeValue(xmlDoc, ConfigXml.SupportAutoGenerateSensorMode.ToString(), m_supportAutoGenerateSensorMode);
            SetNodeValue(xmlDoc, ConfigXml.SupportAutoEncoderMode.ToString(), m_supportAutoEncoderMode);
            SetNodeValue(xmlDoc, ConfigXml.ShowIPAddress.ToString(), m_showIPAddress);
            SetNodeValue(xmlDoc, ConfigXml.AllowToExportConfiguration.ToString(), m_allowToExportConfiguration);
            SetNodeValue(xmlDoc, ConfigXml.SupportMultipleLanguages.ToString(), m_supportMultipleLanguages);
            SetNodeValue(xmlDoc, ConfigXml.ShowDefaultPenMounting.ToString(), m_showDefaultPenMounting);
            SetNodeValue(xmlDoc, ConfigXml.DefaultInkSupplyType.ToString(), m_defaultInkSupplyType);
            SetNodeValue(xmlDoc, ConfigXml.ShowIOConfiguration.ToString(), m_showIOConfiguration);
            SetNodeValue(xmlDoc, ConfigXml.ShowDriveParameters.ToString(), m_showDriveParameters);
            SetNodeValue(xmlDoc, ConfigXml.ShowOutputStatus.ToString(), m_showOutputStatus);
            SetNodeValue(xmlDoc, ConfigXml.DefaultDriveParametersLabel.ToString(), m_defaultDriveParametersLabel);
            SetNodeValue(xmlDoc, ConfigXml.DefaultPageSyncChecking.ToString(), m_defaultPageSyncChecking);
            SetNodeValue(xmlDoc, ConfigXml.IpsSolo.ToString(), IpsSolo );
            // Writes to the same path that Load reads, replacing any existing file.
            xmlDoc.Save(Path.Combine(_folderName, ConfigFile));
        }

        /// <summary>
        /// Looks up nodeName under the root's Parameters element and returns its full inner text.
        /// If Parameters itself is missing, the indexer returns null and the chained lookup throws
        /// NullReferenceException rather than this ApplicationException. Load catches either one.
        /// </summary>
        private string GetNodeValue(XmlDocument xmlDoc, string nodeName)
        {
            // The XmlElement indexer returns the first child element with that name. If a tag
            // appears twice, only the first is read.
            if (xmlDoc.DocumentElement["Parameters"][nodeName] == null)
            {
                throw new ApplicationException("Configuration file is missing a tag: " + nodeName);
            }

            return xmlDoc.DocumentElement["Parameters"][nodeName].InnerText;
        }

        /// <summary>
        /// Same lookup, but a missing tag returns defaultValue instead of throwing. A missing
        /// Parameters element still throws.
        /// </summary>
        private string GetNodeValue(XmlDocument xmlDoc, string nodeName, string defaultValue)
        {
            if (xmlDoc.DocumentElement["Parameters"][nodeName] == null)
            {
                return defaultValue;
            }

            return xmlDoc.DocumentElement["Parameters"][nodeName].InnerText;
        }

        /// <summary>
        /// Appends a new element even if one with the same name already exists, so calling it twice
        /// for one name writes two elements. Load would then read only the first. value must be
        /// non-null, since ToString() is called on it.
        /// </summary>
        private void SetNodeValue(XmlDocument xmlDoc, string nodeName, object value)
        {
            XmlNode node = xmlDoc.CreateElement(nodeName);
            // Text goes in as a text node, so XmlDocument escapes characters such as < and & when
            // saving. Load's InnerText returns them unescaped.
            node.AppendChild(xmlDoc.CreateTextNode(value.ToString()));
            xmlDoc.DocumentElement["Parameters"].AppendChild(node);
        }
        #endregion
    }
}
