/*
 * Holds the single running controller for the whole system. It loads the main configuration and
 * one configuration per line, builds a LineController for each line that validates, keeps firmware
 * images keyed by hardware type, and derives every application, user-storage and USB folder path
 * from a few roots. CreateInstance runs the constructor. The constructor finds the root folder,
 * creates local folders, calls LoadConfiguration, and sets the resource culture. LoadConfiguration
 * also subscribes the event handlers and creates the line controllers. A later
 * StartControllerEvent runs OnStartController, which loads firmware if enabled and then calls
 * Startup. Event handlers, IPS commands and RestartController all work on the shared line
 * controller list and configuration.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Globalization;
using System.Windows.Forms;
using Tsg.Utilities;
using Tsg.Resources;
using Tsg.Messaging;
using Tsg.Discovery;
using Tsg.Discovery.DiscoveryMessages;
using TIPSSystem.Configuration;
using TIPSSystem.SimpleIps;
using TIPSSystem.Utilities;
using TIPSSystem.Jobs;
using TIPSSystem.DynamicData;
using TSGCompact.UI.CE;
using V4Communications;

namespace TIPSSystem.Hardware
{
    //****************************************************************************************************************
    public class TipsController
    {
        // singleton instance of system
        //********************************
        private static TipsController m_tipsController = null;
        /// <summary>
        /// Only the first call builds the instance; later calls keep the existing one. Current
        /// returns null until this has run.
        /// </summary>
        public static void CreateInstance()
        {
            if (m_tipsController == null)
            {
                m_tipsController = new TipsController();
            }
        }

        // member variables
        //*****************
        private string m_rootFolder;
        /// <summary>
        /// Set by LoadConfiguration and replaced each time it runs. The user-storage path
        /// properties read its UserStorageFolder, so they only work once it is set.
        /// </summary>
        private TipsConfig m_configuration;
        /// <summary>
        /// Rebuilt as a new list by every CreateLineControllers call, holding one controller per
        /// line whose configuration validated. IPS and remote XML handlers index it as line number
        /// minus one.
        /// </summary>
        private List<LineController> m_lineControllers;
        private UserConfig m_currentUser;
        /// <summary>
        /// Stays null until LoadFirmwareImage gets past its folder check. It then holds at most one
        /// image per hardware type, the highest version found.
        /// </summary>
        private Dictionary<JetEngineHardwareType, FirmwareImage> m_firmwareImages;
        /// <summary>
        /// Created by Startup over all line controllers, and replaced on every Startup call.
        /// </summary>
        private DynamicDataProcessor _ddProcessor;

        /// <summary>
        /// Null until CreateInstance has been called.
        /// </summary>
        public static TipsController Current
        { 
            get { return m_tipsController; } 
        }
        
        public DynamicDataProcessor DDProcessor
        {
            get { return _ddProcessor; }
        }

        /// <summary>
        /// m_rootFolder always ends in a backslash (see the constructor), so plain concatenation
        /// gives a folder such as root + "Bin\".
        /// </summary>
        public string ApplicationPath
        {
            get { return m_rootFolder + @"Bin\"; }
        }
        public string ConfigurationsPath
        {
            get { return m_rootFolder + @"Configurations\"; }
        }
        public string JobsPath
        {
            get { return m_rootFolder + @"Jobs\"; }
        }

        public string RemoteXmlJobsPath
        {
            get { return JobsPath + @"RemoteXml\"; }
        }

        public string FirmwarePath
        {
            get { return m_rootFolder + @"Firmware\"; }
        }
        public string LicensePath
        {
            get { return m_rootFolder + @"License\"; }
        }

        /// <summary>
        /// Comes straight from the loaded configuration. This is the base for every UserStorage*
        /// path, the backup path and the log paths below.
        /// </summary>
        public string UserStoragePath
        {
            get { return m_configuration.UserStorageFolder; }
        }
        public string UserStorageJobsPath
        {
            // Built as user storage folder, then the OEM storage root folder, then "Jobs\". The
            // logs and scripts variants differ only in the last segment.
            get { return UserStoragePath + OemSettings.Current.StorageRootFolder + @"Jobs\"; }
        }
        public string UserStorageLogsPath
        {
            get { return UserStoragePath + OemSettings.Current.StorageRootFolder + @"Logs\"; }
        }
        public string UserStorageScriptsPath
        {
            get { return UserStoragePath + OemSettings.Current.StorageRootFolder + @"Scripts\"; }
        }

        // Path of USB drive (always there, writeable or not)
        private string m_usbDrivePath = @"\USB Hard Disk\";
        /// <summary>
        /// Starts as a fixed device path. ModifyForXP replaces it with the first ready removable
        /// drive, or with null when none is found.
        /// </summary>
        public string USBDrivePath
        {
            get { return m_usbDrivePath; }
        }

        public string USBDriveJobsPath
        {
            // Same layout as the user-storage paths, but based on the USB drive path.
            get { return USBDrivePath + OemSettings.Current.StorageRootFolder + @"Jobs\"; }
        }
        public string USBDriveLogsPath
        {
            get { return USBDrivePath + OemSettings.Current.StorageRootFolder + @"Logs\"; }
        }
        public string USBDriveConfigurationsPath
        {
            get { return USBDrivePath + OemSettings.Current.StorageRootFolder + @"Configurations\"; }
        }
        public string USBDriveLicensePath
        {
            get { return USBDrivePath + OemSettings.Current.StorageRootFolder + @"License\"; }
        }
        public string USBDriveScriptsPath
        {
            get { return USBDrivePath + OemSettings.Current.StorageRootFolder + @"Scripts\"; }
        }

        /// <summary>
        /// Backups sit beside Jobs and Logs under the OEM storage root of the user storage folder.
        /// </summary>
        public string BackupPath
        {
            get { return UserStoragePath + OemSettings.Current.StorageRootFolder + @"Backups\"; }
        }
        
        /// <summary>
        /// Production and operations logs share one folder with UserStorageLogsPath. Creating any
        /// one of the three creates all of them.
        /// </summary>
        public string ProductionLogsPath
        {
            get { return UserStorageLogsPath; }
        }
        public string OperationsLogsPath
        {
            get { return UserStorageLogsPath; }
        }
        public string DebugLogsPath
        {
            // Debug and data logs are subfolders of the shared user-storage logs folder.
            get { return UserStorageLogsPath + @"Debug Logs\"; }
        }
        public string DataLogsPath
        {
            get { return UserStorageLogsPath + @"Data Logs\"; }
        }
        public string UsersPath
        {
            // The users file lives in the local Configurations folder, not in user storage.
            get { return ConfigurationsPath + @"Users.xml"; }
        }

        // properties
        //***********
        public string RootFolder
        {
            get { return m_rootFolder; }
        }
        public TipsConfig Configuration
        {
            get { return m_configuration; }
        }
        public List<LineController> LineControllers
        {
            get { return m_lineControllers; }
        }

        public UserConfig CurrentUser
        {
            get { return m_currentUser; }
            set { m_currentUser = value; }
        }
        public String CurrentUserID
        {
            // Gives an empty string instead of null when no user is logged in.
            get { return (m_currentUser == null) ? "" : m_currentUser.UserName; }
        }
        public PermissionLevel CurrentUserPermissionLevel
        {
            // With no logged-in user, the Technician level is reported.
            get { return (m_currentUser == null) ? PermissionLevel.Technician : m_currentUser.PermissionLevel; }
        }

        // singleton wide list of recent jobs
        public List<JobFileInfo>  RecentJobsList { get; private set; }

        //************************************************************************************************************
        private TipsController()
        {
            // determine path off application
            Module[] thisAssemblyModules = Assembly.GetExecutingAssembly().GetModules();
            // Takes the folder of the first module's file and then its parent. For example, a
            // module at "\App\Bin\TIPS.exe" gives "\App\Bin", then "\App", then "\App\" after the
            // backslash is added, so ApplicationPath maps back to "\App\Bin\".
            m_rootFolder = Path.GetDirectoryName(thisAssemblyModules[0].FullyQualifiedName);
            m_rootFolder = Path.GetDirectoryName(m_rootFolder);
            m_rootFolder += @"\";

            // create local job storage folders in application directory if necessary
            Directory.CreateDirectory(JobsPath);
            // Directory.CreateDirectory does nothing for a folder that already exists and also
            // creates missing parents. The Jobs folder would exist even without the call above.
            Directory.CreateDirectory(RemoteXmlJobsPath);
            Directory.CreateDirectory(ConfigurationsPath);

            // load configuration
            m_configuration = null;
            // This must run before the culture step below, which reads m_configuration.Language.
            // It also subscribes the event handlers and creates the line controllers.
            LoadConfiguration();

            // set resx culture based on settings
            var cultureName = Localizer.GetLanguageCode(m_configuration.Language);
            // If the culture name is rejected, or reading a resource under it throws, the catch
            // falls back to en-US.
            try
            {
                TIPSSystem.Properties.Resources.Culture = new CultureInfo(cultureName);
                // Reading one resource inside the try makes the resource lookup for the new
                // culture happen here, where a failure can still be caught.
                string teststr = TIPSSystem.Properties.Resources.ErrorPenDriverError;
            }
            catch (Exception)
            {
                TIPSSystem.Properties.Resources.Culture = new CultureInfo("en-US"); 
            }

            // init new object
            RecentJobsList = new List<JobFileInfo>();

            // currently logged in user
            m_currentUser = null;
        }

        //**********************************************************************************************************
        // handler function for controller start event
        private void OnStartController(Object eventData)
        {
            // load the firmware image into memory if necessary
            if (m_configuration.AutomaticFirmwareUpdate)
            {
                // Firmware is only loaded here when automatic update is on. OnTipsConfigChanged
                // loads it later if the setting is turned on after startup.
                LoadFirmwareImage();
            }

            // kick off communications with print controllers
            Startup();
        }

        //**********************************************************************************************************
        // system configuration utility functions
        private void LoadConfiguration()
        {
            // load main configuration
            String FQFileName = Path.Combine(ConfigurationsPath, "TIPSConfiguration.xml");
            // A new TipsConfig replaces any earlier one, which matters when RestartController
            // calls this again. Load reads the same file name that SaveConfiguration writes.
            m_configuration = new TipsConfig();
            m_configuration.Load(FQFileName);

            // create user storage folders if necessary
            // path may not be present e.g. disconnected server mounts
            if (Directory.Exists(m_configuration.UserStorageFolder))
            {
                // Runs only when the storage folder exists, so a missing mount creates nothing.
                // CreateDirectory also builds each intermediate folder, such as the OEM storage
                // root.
                Directory.CreateDirectory(UserStorageJobsPath);
                Directory.CreateDirectory(UserStorageLogsPath);
                Directory.CreateDirectory(BackupPath);
                // ProductionLogsPath and OperationsLogsPath resolve to UserStorageLogsPath, so
                // these two calls create nothing new.
                Directory.CreateDirectory(ProductionLogsPath);
                Directory.CreateDirectory(OperationsLogsPath);
                Directory.CreateDirectory(DebugLogsPath);
                Directory.CreateDirectory(DataLogsPath);
            }

            // load line configuration information for all possible lines
            for (int i = 1; i <= OemSettings.Current.MaxLines; ++i)
            {
                // Each line number from 1 to MaxLines gets exactly one LineConfig, either loaded
                // from its file or built from defaults, so the configuration always lists MaxLines
                // lines.
                LineConfig lineConfig = null;

                // attempt to load the device configuration
                SystemConfiguration systemConfig = new SystemConfiguration();
                String fileName = String.Format("{0}Line{1}.xml", ConfigurationsPath, i);
                // Because of short-circuit evaluation, Load is only tried when the file exists. A
                // missing file, a failed load, or a file with no LineConfig device leaves
                // lineConfig null and falls through to the defaults.
                if (File.Exists(fileName) && systemConfig.Load(fileName))
                {
                    // look for a line config, should be only one
                    foreach (Device dev in systemConfig.Devices)
                    {
                        // The first LineConfig device in the file is used, and any later ones are
                        // ignored.
                        if (dev is LineConfig)
                        {
                            lineConfig = dev as LineConfig;
                            break;
                        }
                    }
                }

                // no config files or were bogus, use default settings
                if (lineConfig == null)
                {
                    // Default line. It is enabled only on a product with a single line: MaxLines 1
                    // gives Enabled true, and MaxLines 4 leaves all four default lines disabled.
                    lineConfig = new LineConfig();
                    lineConfig.Name = OemSettings.Current.GetDefaultLineName(i);
                    lineConfig.Enabled = (OemSettings.Current.MaxLines == 1);
                    // The line is added to the system configuration before BuildDependencies, so
                    // dependency building sees it as one of the devices.
                    systemConfig.Devices.Add(lineConfig);
                    lineConfig.BuildDependencies(systemConfig);

                    // the print controller is the default device in system config
                    if (i == 1)
                    {
                        IPAddress defaultIp = IPAddress.Parse("192.168.0.2");
                        IPAddress defaultSubnetMask = IPAddress.Parse("255.255.255.0");
                        IPAddress defaultGateway = IPAddress.Parse("0.0.0.0");
                        lineConfig.AddPrintController(1, MACAddress.Empty, defaultIp, defaultSubnetMask, defaultGateway);
                    }

                }

                // IPS Solo Settings
                if (OemSettings.Current.IpsSolo)
                {
                    // The IPS Solo setting applies to loaded and default lines alike, and
                    // overrides whatever the file contained.
                    ForceIpsSoloConfiguration(lineConfig);
                }

                // assign line number and add to config
                lineConfig.LineNumber = i;
                m_configuration.LineConfigs.Add(lineConfig);
            }

            // new from or possibly existing configuration files, may need upgrading
            UpgradeConfigurationIfRequired();

            // make sure logging level is set correctly
            Logger.Current.LogLevel = m_configuration.DebugLogType;

            // register the controller to receive controller nd line level messages reqarding configuration changes and start control
            EventManager.Register(this, m_configuration.Guid);
            // The line-config and start events are subscribed under the configuration Guid, and
            // the remaining events under this object. Shutdown removes both sets through
            // Unregister and UnSubscribeAll.
            EventManager.Subscribe(Guid.Empty, typeof(LineConfigChangedEvent), m_configuration.Guid, new EventManager.ProcessEventHandler(OnLineConfigurationChangedEvent));
            EventManager.Subscribe(Guid.Empty, typeof(StartControllerEvent), m_configuration.Guid, new EventManager.ProcessEventHandler(OnStartController));
            EventManager.Subscribe(Guid.Empty, typeof(TipsConfigChangedEvent), this, new EventManager.ProcessEventHandler(OnTipsConfigChanged));
            EventManager.Subscribe(Guid.Empty, typeof(DiscoveryMessageEvent), this, new EventManager.ProcessEventHandler(OnDiscoveryMessage));
            EventManager.Subscribe(Guid.Empty, typeof(SimpleIpsEvent), this, new EventManager.ProcessEventHandler(OnSimpleIpsEvent));
            EventManager.Subscribe(Guid.Empty, typeof(StartRemoteXMLJobEvent), this, new EventManager.ProcessEventHandler(OnStartRemoteXMLJob));
            EventManager.Subscribe(Guid.Empty, typeof(JobLoadedEvent), this, new EventManager.ProcessEventHandler(OnJobLoaded));

            // create the controller objects for each line
            CreateLineControllers();
        }

        /// <summary>
        /// Forces a line into the single print controller, single pen group, single pen layout, and
        /// turns off features that layout lacks. It is applied after loading, so the forced values
        /// win over saved ones.
        /// </summary>
        private static void ForceIpsSoloConfiguration(LineConfig lineConfig)
        {
            lineConfig.Enabled = true;
            lineConfig.EnablePageSyncChecking = false;

            // remove ALL but the first print controller
            while (lineConfig.PrintControllerConfigs.Count > 1)
            {
                // Index 1 is always removed, so the loop ends when only the first controller
                // remains. Each removed controller is dropped from both the line's list and the
                // system configuration's devices.
                PrintControllerConfig pcConfig = lineConfig.PrintControllerConfigs[1];
                lineConfig.PrintControllerConfigs.Remove(pcConfig);
                lineConfig.SystemConfiguration.RemoveDevice(pcConfig, true);
            }

            //set IPS defaults for print controller config
            if (lineConfig.PrintControllerConfigs.Count > 0)
            {
                PrintControllerConfig pcConfig = lineConfig.PrintControllerConfigs[0];
                // The print controller hardware type is forced whatever was saved.
                pcConfig.JetEngineType = new JetHardware(JetHW.PrintController);

                // remove ALL but the first pen group
                while (pcConfig.PenGroupConfigs.Count > 1)
                {
                    // Index 1 is always removed, as above, until only the first pen group is left.
                    pcConfig.RemovePenGroup(pcConfig.PenGroupConfigs[1]);
                }

                // if there is no pen group create one
                if (pcConfig.PenGroupConfigs.Count == 0)
                {
                    // A fresh pen group is linked to the controller by ParentId and added to the
                    // devices before BuildDependencies. Then default pen distances are applied.
                    PenGroupConfig penGroup = new PenGroupConfig();
                    penGroup.PenStallID = PenStallIDs.HP_Industrial;
                    penGroup.Name = penGroup.PenStallID.ToString();
                    penGroup.ParentId = pcConfig.Guid;

                    penGroup.Enabled = true;
                    pcConfig.SystemConfiguration.Devices.Add(penGroup);
                    penGroup.BuildDependencies(pcConfig.SystemConfiguration);
                    pcConfig.SetDefaultPenDistances(penGroup);
                }

                // The one pen group is set to one pen starting at pen 1. The next lines assume
                // PenConfigs has at least one entry.
                pcConfig.PenGroupConfigs[0].NumberOfPens = 1;
                pcConfig.PenGroupConfigs[0].FirstPen = 1;
                pcConfig.PenConfigs[0].PowerEnable = true;
                pcConfig.PenConfigs[0].PrintDirection = false;

                // IPS doesn't have lots of outputs
                pcConfig.EnableStackLight = false;
                // Fixed positions in the input and output event lists are turned off. Those lists
                // must be long enough for indexes 6 and 2.
                pcConfig.IOEventsConfig.InputEventConfigs[6].Enable = false;
                pcConfig.IOEventsConfig.OutputEventConfigs[2].Enable = false;
            }
        }

        //**********************************************************************************************
        // Upgrade the configuration to resolve any incompatibilities
        private void UpgradeConfigurationIfRequired()
        {
        }

        //**********************************************************************************************************
        // handler of Controller configuration saved event
        public void SaveConfiguration()
        {
            // save main configuration
            String FQFileName = ConfigurationsPath + "TIPSConfiguration.xml";
            // Writes the same file LoadConfiguration reads; ConfigurationsPath already ends in a
            // backslash.
            m_configuration.Save(FQFileName);

            // save the line configurations
            foreach (LineConfig lineConfig in m_configuration.LineConfigs)
            {
                String fileName = String.Format("{0}Line{1}.xml", ConfigurationsPath, lineConfig.LineNumber);
                lineConfig.SystemConfiguration.Save(fileName);
            }
        }

        //**********************************************************************************************************
        // firmware image functions
        private void LoadFirmwareImage()
        {
            // does firmware directory exist?
            if (!Directory.Exists(FirmwarePath))
            {
                // Returning here leaves m_firmwareImages as it was, null on the first attempt.
                // GetFirmwareImage then returns null, and OnTipsConfigChanged tries again on the
                // next change.
                Logger.AddLog(LogType.Error, "TipsController", "Firmware folder does not exist: {0}", FirmwarePath);
                return;
            }

            // load all firmware file images
            m_firmwareImages = new Dictionary<JetEngineHardwareType, FirmwareImage>();
            // Every file in the folder is read as a firmware image, with no extension filter.
            String[] firmwareFiles = Directory.GetFiles(FirmwarePath);
            foreach (String firmwareFile in firmwareFiles)
            {
                // create firmware image
                FirmwareImage firmwareImage = new FirmwareImage();
                firmwareImage.LoadImageInfo(firmwareFile);

                // Versions at or below 2,000,000 fall through to Unknown, as in Imager.GetHardwareType.
                JetEngineHardwareType hwType = JetEngineHardwareType.Unknown;

                // "V4" firmware versions are 9,000,000+
                if (firmwareImage.Version > 9000000)
                {
                    hwType = JetEngineHardwareType.V7Hardware;
                }
                // "V3" firmware versions are 5,000,000+
                else if (firmwareImage.Version > 5000000)
                {
                    hwType = JetEngineHardwareType.V5Hardware;
                }
                // "32Bit" firmware versions are 2,000,000+
                else if (firmwareImage.Version > 2000000)
                {
                    hwType = JetEngineHardwareType.V4Hardware;
                }

                // Comparisons are strict. For example, version 9,500,000 maps to V7Hardware,
                // exactly 9,000,000 maps to V5Hardware, 2,500,000 maps to V4Hardware, and
                // 1,500,000 stays Unknown.
                Logger.AddLog(LogType.Info, "TipsController", $"Loading firmware file: {firmwareFile}. Version: {firmwareImage.Version}, Hardware Type: {hwType.ToString()}");

                FirmwareImage storedImage;
                // The first image seen for a hardware type is stored as is.
                if (!m_firmwareImages.TryGetValue(hwType, out storedImage))
                {
                    m_firmwareImages.Add(hwType, firmwareImage);
                }
                else
                {
                    // if we already have a higher firmware version for the new hardware skip this new firmware file
                    if (firmwareImage.Version >= storedImage.Version)
                    {
                        // With >=, an equal version from a later file replaces the stored one, so
                        // among ties the file order from GetFiles decides.
                        m_firmwareImages[hwType] = firmwareImage;
                    }
                }
            }            
        }

        //**********************************************************************************************************
        // handler functions
        //******************
        public void CreateLineControllers()
        {
            // reset
            m_lineControllers = new List<LineController>();

            // One try surrounds the whole loop. An exception for one line stops the remaining
            // lines, and controllers already added stay in the list.
            try
            {
                // create and startup a LineController for each line configuration
                CallContext callContext = new CallContext();
                foreach (LineConfig lineConfig in m_configuration.LineConfigs)
                {
                    // All lines share one CallContext. A line whose system configuration is
                    // missing or fails validation gets no controller, so the list can be shorter
                    // than LineConfigs.
                    if (lineConfig.SystemConfiguration != null && lineConfig.SystemConfiguration.Validate(callContext))
                    {
                        LineController lineController = new LineController(lineConfig);
                        // Create runs before the controller is added, so a controller whose Create
                        // throws never enters the list.
                        lineController.Create();
                        m_lineControllers.Add(lineController);
                    }
                }
            }
            catch (Exception err)
            {
                Logger.AddLog(err, "TipsController", "CreateLineControllers Caught exception");
            }
        }

        public void Startup()
        {
            Logger.AddLog(LogType.Debug, "TipsController", "Received Startup command");
            try
            {
                // purge remote xml job collection
                RemoteXMLJobHelper.PurgeRemoteXmlJobs();

                // start line controllers sending and receiving print controller messages
                foreach (LineController lineController in m_lineControllers)
                {
                    // Every created controller is in the list, but only enabled lines are started
                    // here.
                    if (lineController.Configuration.Enabled)
                    {
                        lineController.Startup();
                    }
                }

                // The processor receives every controller, including disabled ones, and a new one
                // replaces the old on each Startup.
                _ddProcessor = new DynamicDataProcessor(m_lineControllers);

                // attempt to load the last job and/or print as requested
                if (m_configuration.AutoLoadLastJob || m_configuration.AutoStartPrintLastJob)
                {
                    foreach (LineController lineController in m_lineControllers)
                    {
                        if (lineController.Configuration.Enabled)
                        {
                            // This only sets a flag on enabled lines; the line controller does the
                            // actual loading. Either auto-load or auto-print setting turns it on.
                            lineController.AutoLoadJobOnStartup = true;
                        }
                    }
                }
            }
            catch (Exception err)
            {
                Logger.AddLog(err, "TipsController", "Startup Caught exception");
            }
        }

        public void Shutdown()
        {
            // turn off the line controllers
            EventManager.UnSubscribeAll(this);
            // Unsubscribing and unregistering come first, so no configuration or IPS events reach
            // the handlers while the lines are stopping.
            EventManager.Unregister(m_configuration.Guid);

            // dispose of dynamic data
            _ddProcessor.Dispose();

            // lock as we iterate over line controlllers, this is to protect
            // against being called on a different thread...
            lock (m_lineControllers)
            {
                // The list itself is the lock object, so another holder of the same lock waits
                // until every line has shut down.
                foreach(LineController lineController in m_lineControllers)
                {
                    lineController.Shutdown();
                }
            }
        }

        // handler functions of LineConfigChanged event        
        private void OnLineConfigurationChangedEvent(Object eventData)
        {
            // The cast expects a LineConfigChangedEvent; any other type throws
            // InvalidCastException.
            LineConfigChangedEvent lineConfigEvent = (LineConfigChangedEvent)eventData;

            // locate line controller associated with this line configuration
            LineController lineController = null;
            foreach(LineController controller in m_lineControllers)
            {
                // The line is matched by its configuration Guid, not by line number.
                if (controller.Configuration.Guid == lineConfigEvent.LineId)
                {
                    lineController = controller;
                    break;
                }
            }

            // if no line controller was located then this is being called prior
            // to the Controller itself receiving this event and configuring the device
            if (lineController != null)
            {
                // first stop the line (this will shutdown the Print Controller comm threads)
                if (lineConfigEvent.RestartLine)
                {
                    // The line is stopped before its file is saved and before it is recreated, so
                    // Create and Startup below always begin from a stopped line.
                    lineController.Shutdown();
                }

                // save the current module configuration to disk
                String fileName = String.Format("{0}Line{1}.xml", ConfigurationsPath, lineController.Configuration.LineNumber);
                // The line's file is saved on every change, whether or not a restart was
                // requested.
                lineController.Configuration.SystemConfiguration.Save(fileName);

                // create and start the line if it is enabled and has a valid configuration
                if (lineConfigEvent.RestartLine)
                {
                    CallContext callContext = new CallContext();
                    // After the shutdown above, the line only comes back when its configuration
                    // validates and it is enabled; otherwise it stays stopped.
                    if (lineController.Configuration.SystemConfiguration != null &&
                        lineController.Configuration.SystemConfiguration.Validate(callContext) &&
                        lineController.Configuration.Enabled)
                    {
                        lineController.Create();
                        lineController.Startup();
                        EventManager.FireEvent(lineController.Configuration.Guid, new LineRestartedEvent(lineController.Configuration.Guid));
                    }
                }
                else if (lineController.Configuration.Enabled)
                {
                    // fire any events indicating devices need attention...
                    EventManager.FireEvent(Guid.Empty, new ComPortConfigurationChangedEvent(lineController.Configuration.LineNumber));
                    // Without a restart, an enabled line is told its COM ports may have changed.
                    // The hardware configuration is sent only when the event asks for it.
                    if (lineConfigEvent.SendHWConfiguration)
                    {
                        EventManager.FireEvent(Guid.Empty, new SendHardwareConfigurationEvent(lineController.Configuration.Guid));
                    }
                }
            }
        }

        // handler functions of Controller configuration changed event
        private void OnTipsConfigChanged(Object eventData)
        {
            TipsConfigChangedEvent tipsConfigEvent = (TipsConfigChangedEvent)eventData;
            // Only changes to this controller's own configuration are handled.
            if (tipsConfigEvent.TipsId == this.m_configuration.Guid)
            {
                SaveConfiguration();

                // should we load the firmware
                if (m_configuration.AutomaticFirmwareUpdate && m_firmwareImages == null)
                {
                    // This loads firmware once, the first time the setting is on while no images
                    // are held. Later changes keep the images already loaded.
                    LoadFirmwareImage();
                }
            }
        }

        //**********************************************************************************************************
        // restart TCP control interface functions        
        public void RestartController()
        {
            // Runs a full cycle: unsubscribe and stop every line, wait 5 seconds on the calling
            // thread, reload all configuration files, then start again.
            Shutdown();

            System.Threading.Thread.Sleep(5000);

            // Reloading also re-subscribes the handlers and rebuilds the line controllers from the
            // new configuration, before Startup uses them.
            LoadConfiguration();

            Startup();
        }

        public List<String> GetLoadedJobList()
        {
            List<String> jobList = new List<string>();

            foreach (LineController lineController in m_lineControllers)
            {
                // Lines with no current job, or whose job is not loaded, add nothing. The result
                // can be empty.
                if (lineController.CurrentJob != null && lineController.CurrentJob.JobLoaded)
                {
                    jobList.Add(lineController.CurrentJob.JobFileInfo.JobPath); 
                }
            }

            return jobList;
        }

        //**********************************************************************************************************
        // used by LineController to get a firmware image, firmware has to be one version per hardware type
        internal FirmwareImage GetFirmwareImage(JetEngineHardwareType hardwareType)
        {
            FirmwareImage firmwareImage = null;

            // Returns null when firmware was never loaded or no image matches the type.
            if (m_firmwareImages != null)
            {
                if (!m_firmwareImages.TryGetValue(hardwareType, out firmwareImage))
                {
                    firmwareImage = null;
                }
                else
                {
                    Logger.AddLog(LogType.Info, "TipsController",
                            "Found firmware image. File: {0}, Version: {1}, Hardware Type: {2}",
                            firmwareImage.FirmwareFile, firmwareImage.Version, hardwareType.ToString());
                }
            }

            return firmwareImage;
        }
        public void SaveDebugLogs()
        {
            // Saving needs the user storage folder. If it is missing, an error box is shown and
            // nothing is written.
            if (!Directory.Exists(UserStoragePath))
            {
                CustomMessageBox.Show(TIPSSystem.Properties.Resources.DebugLogsSaveError);
                return;
            }

            try
            {

                // save job metrics
                RemoteXMLJobHelper.SaveRemoteXmlJobsToLogFile();

                // save any logged internal logging messages
                if (!Directory.Exists(DebugLogsPath))
                {
                    Directory.CreateDirectory(DebugLogsPath);
                }

                // override the default path for debug logs from UI button press
                Logger.Current.FilePathLastNLogs = DebugLogsPath;
                Logger.WriteLastNLogs();

                CustomMessageBox.Show(string.Format(TIPSSystem.Properties.Resources.LogSaveSuccess, Logger.Current.FilePathLastNLogs));
            }
            catch (Exception err)
            {
                CustomMessageBox.Show(string.Format(TIPSSystem.Properties.Resources.DebugLogsSaveException, err.Message));
            }
        }

        public void SaveDataLogs()
        {
            if (!Directory.Exists(UserStoragePath))
            {
                CustomMessageBox.Show(TIPSSystem.Properties.Resources.DataLogsSaveError);
                return;
            }

            try
            {
                // save any logged internal logging messages
                if (!Directory.Exists(DataLogsPath))
                {
                    Directory.CreateDirectory(DataLogsPath);
                }

                // The finally block puts the cursor back even when SaveDataLogs throws.
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
                DataLog.Current.SaveDataLogs();
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;

                CustomMessageBox.Show(string.Format(TIPSSystem.Properties.Resources.LogSaveSuccess, DataLogsPath));
            }
            catch (Exception err)
            {
                CustomMessageBox.Show(string.Format(TIPSSystem.Properties.Resources.DataLogsSaveException, err.Message));
            }
            finally
            {
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
            }

        }

        //**********************************************************************************************************
        public bool CanShutdownApplication()
        {
            // Stops at the first line that is printing or ready to print, or whose loaded job
            // still has its lock file. If no line matches, the result is true.
            bool canShutdown = true;

            // we're shutting down get out of printing and send a STOP command
            // (required for cleanup of print controller on shutdown)
            foreach(LineController line in m_lineControllers)
            {
                if ((line.LineMonitor.CurrentStatus.State == ControllerState.Printing) || 
                    (line.LineMonitor.CurrentStatus.State == ControllerState.ReadyToPrint))
                {
                    canShutdown = false;
                }
                    // if job lock file exists then LoadRunXml is still being run
                else if (line.CurrentJob.JobLoaded && File.Exists(line.CurrentJob.JobFileInfo.JobLockFilePath))
                {
                    canShutdown = false;
                }

                if (!canShutdown)
                    break;
            }

            return canShutdown;
        }

        private void OnDiscoveryMessage(object eventData)
        {
            // only handle discovery message events
            DiscoveryMessageEvent discoveryEvent = (DiscoveryMessageEvent)eventData;

            // Only GetLoadedJobsList messages are handled here; other discovery messages are
            // ignored.
            if (discoveryEvent.Message is GetLoadedJobsList)
            {
                GetLoadedJobsList getLoadedJobsList = (GetLoadedJobsList)discoveryEvent.Message;

                // The addresses are compared as strings, so only a request for this controller's
                // configured IP gets a reply.
                if (getLoadedJobsList.IpAddress.ToString() == this.m_configuration.IPAddress.ToString())
                {
                    List<String> jobList = GetLoadedJobList();

                    GetLoadedJobsListResponse response = new GetLoadedJobsListResponse(this.m_configuration.IPAddress, jobList);
                    // The reply goes to the address the request came from and carries the paths of
                    // the loaded jobs.
                    DiscoveryManager.Current.SendMessage(discoveryEvent.Sender.Address, DiscoveryMessageType.GetLoadedJobsListResponse, response);
                }
            }
        }

        private void OnSimpleIpsEvent(Object eventData)
        {
            // A non-SimpleIpsEvent argument throws ArgumentException.
            if (eventData is SimpleIpsEvent)
            {
                SimpleIpsEvent ipsEvent = (SimpleIpsEvent)eventData;

                // handle a LINE command....
                if (ipsEvent.Message is LineStatusCmd)
                {
                    LineStatusCmd lineCmd = ipsEvent.Message as LineStatusCmd;
                    // Builds the line status reply from this controller and sends it to the
                    // command's source.
                    ISimpleIpsCommand response = new LineStatusResponseCmd(this);
                    ipsEvent.Proxy.SendMessage(lineCmd.Source, response);
                }

                // handle a single line command
                if (ipsEvent.Message is ISingleLineCommand)
                {
                    int lineNumber = (ipsEvent.Message as ISingleLineCommand).LineNumber;
                    if (lineNumber > LineControllers.Count || lineNumber < 1)
                    {
                        ipsEvent.Proxy.SendMessage(ipsEvent.Message.Source,
                            new ResultCmd(false, ErrorType.Warning, ErrorAndWarningCodes.INVALID_LINE_WARNING, lineNumber.ToString()));
                    }
                    else
                    {
                        // RUNJOB, LOADRUNJOB, STOPJOB
                        ProcessIPS_JobCmd(ipsEvent, LineControllers[lineNumber - 1]);
                        return;
                    }
                }

                // DIR config
                if (ipsEvent.Message.MessageID == (int)SimpleIpsCommand.DirConfig)
                {
                    // Directory configuration commands are handled by ProcessIPS_DirConfigCmd, and
                    // handling ends here.
                    ProcessIPS_DirConfigCmd(ipsEvent);
                    return;
                }

                // LOADRUNXML
                if (ipsEvent.Message.MessageID == (int)SimpleIpsCommand.LoadRunXMLJob)
                {
                    // LOADRUNXML commands go to ProcessIPS_LoadRunXMLJobCmd.
                    ProcessIPS_LoadRunXMLJobCmd(ipsEvent);
                    return;
                }
            }
            else
                throw new ArgumentException("DorriDex Exception: Invalid argument type for SimpleIpsEvent event");
        }

        //**********************************************************************************************************
        /// <summary>
        /// This is used to modify the configuration data to a suitable state for XP
        /// after the configuration was designed in CE.
        /// 
        /// Here we will be creating some required missing directories, setting up some default values,
        /// disabling some devices that are not compatible with XP, etc...
        /// </summary>
        public void UpdateConfigForXP()
        {
            // ModifyForXP runs first so that the USB paths checked below use the drive it found.
            ModifyForXP();

            Configuration.ModifyForXP();

            // ensure required directories exist
            if (!Directory.Exists(BackupPath))
            {
                Directory.CreateDirectory(BackupPath);
            }
            if (!Directory.Exists(DebugLogsPath))
            {
                Directory.CreateDirectory(DebugLogsPath);
            }
            if (!Directory.Exists(FirmwarePath))
            {
                Directory.CreateDirectory(FirmwarePath);
            }
            if (!Directory.Exists(OperationsLogsPath))
            {
                Directory.CreateDirectory(OperationsLogsPath);
            }
            if (!Directory.Exists(ProductionLogsPath))
            {
                Directory.CreateDirectory(ProductionLogsPath);
            }

            // When no removable drive was found, the path is null and every USB folder is skipped.
            if (!String.IsNullOrEmpty(USBDrivePath))
            {
                if (!Directory.Exists(USBDriveConfigurationsPath))
                {
                    Directory.CreateDirectory(USBDriveConfigurationsPath);
                }
                if (!Directory.Exists(USBDriveJobsPath))
                {
                    Directory.CreateDirectory(USBDriveJobsPath);
                }
                if (!Directory.Exists(USBDriveLogsPath))
                {
                    Directory.CreateDirectory(USBDriveLogsPath);
                }
                if (!Directory.Exists(USBDrivePath))
                {
                    Directory.CreateDirectory(USBDrivePath);
                }
            }

            // The user-storage folders are created here even when the storage folder did not
            // exist, because CreateDirectory builds the parents too.
            if (!Directory.Exists(UserStorageJobsPath))
            {
                Directory.CreateDirectory(UserStorageJobsPath);
            }
            if (!Directory.Exists(UserStorageLogsPath))
            {
                Directory.CreateDirectory(UserStorageLogsPath);
            }
            if (!Directory.Exists(UserStoragePath))
            {
                Directory.CreateDirectory(UserStoragePath);
            }

            if (!Directory.Exists(Configuration.UserStorageFolder))
            {
                Directory.CreateDirectory(Configuration.UserStorageFolder);
            }

            // save settings back
            SaveConfiguration();
        }

        //**********************************************************************************************************
        /// <summary>
        /// Updates the configuration for XP instead of CE
        /// </summary>
        public void ModifyForXP()
        {
            // standard version has a USB drive of "/USB Hard Disk/", so check for somethign different
            m_usbDrivePath = FindUSBDriveXP();
        }

        /// <summary>
        /// Used to find a USB drive on XP.
        /// Checks for a USB disk and returns its root directory.
        /// </summary>
        /// <returns></returns>
        private string FindUSBDriveXP()
        {
            // search all logical partitions
            DriveInfo[] driveInfos = DriveInfo.GetDrives();
            // Returns the name of the first ready removable drive, for example "E:\", or null when
            // there is none.
            foreach (DriveInfo driveInfo in driveInfos)
            {
                if (driveInfo.IsReady && driveInfo.DriveType == DriveType.Removable)
                {
                    return driveInfo.Name;
                }
            }

            return null;
        }

        private void ProcessIPS_DirConfigCmd(SimpleIpsEvent ipsEvent)
        {
            DirConfigCmd cmd = ipsEvent.Message as DirConfigCmd;
            IIpsProxy mProxy = ipsEvent.Proxy;

            bool validResolution = true;

            // resolution setting only - only 600dpi is tested
            // xscale setting is nothing valid right now.
            VerticalResolution newRes = VerticalResolution.DPI_300;

            // The match ignores case, so "600_dpi" is accepted. Any other value is rejected with
            // an invalid-parameter error.
            if (String.Compare(cmd.VerticalResolution, "300_DPI", true) == 0)
            {
                newRes = VerticalResolution.DPI_300;
            }
            else if (String.Compare(cmd.VerticalResolution, "600_DPI", true) == 0)
            {
                newRes = VerticalResolution.DPI_600;
            }
            else
            {
                mProxy.SendMessage(cmd.Source, new ResultCmd(false, ErrorType.Error, ErrorAndWarningCodes.INVALID_PARAMETER_ERROR, Properties.Resources.ErrorInvalidParameter));
                validResolution = false;
            }

            if (validResolution)
            {
                // allow the line to change the DIRConfig for the hardware verticalResolution
                DirConfigChangedEvent resEvent = new DirConfigChangedEvent();
                resEvent.VericalResolution = newRes;
                // The new resolution is broadcast with an empty Guid, and the lines apply it.
                EventManager.FireEvent(Guid.Empty, resEvent);

                mProxy.SendMessage(cmd.Source, new ResultCmd(true, ErrorType.Unknown, 0, "DirConfig"));
            }
            else
                mProxy.SendMessage(cmd.Source, new ResultCmd(false, ErrorType.Unknown, 0, "DirConfig"));
        }

        private void ProcessIPS_LoadRunXMLJobCmd(SimpleIpsEvent ipsEvent)
        {
            LoadRunXMLJobCmd cmd = ipsEvent.Message as LoadRunXMLJobCmd;
            IIpsProxy mProxy = ipsEvent.Proxy;

            ErrorType err = ErrorType.Warning;
            int param = 0;
            String str = "";
            // Validate fills err, param and str. A failure sends those values back.
            if (!cmd.Validate(out err, out param, out str))
            {
                mProxy.SendMessage(cmd.Source, new ResultCmd(false, err, param, str));
            }

            // are we processing remote XML print jobs
            else
            {
                RemoteXMLJobHelper helper = new RemoteXMLJobHelper();
                // ProcessRemoteXmlJobs sets param. A non-zero value means processing failed.
                if (!helper.ProcessRemoteXmlJobs(cmd.LineNumbers, cmd.AutoStartPrint, cmd.AutoStartTimeoutInSeconds, cmd.JetEngineJobs, out param))
                {
                    mProxy.SendMessage(cmd.Source, new ResultCmd(false, err, param, str));
                }
            }

            // The final result depends only on param. Zero, from a successful Validate and helper
            // run, reports success.
            if (param == 0)
            {
                mProxy.SendMessage(cmd.Source, new ResultCmd(true, ErrorType.Unknown, 0, "LoadRunXMLJob"));
            }
            else
                mProxy.SendMessage(cmd.Source, new ResultCmd(false, ErrorType.Unknown, 0, "LoadRunXMLJob"));

        }

        private void ProcessIPS_JobCmd(SimpleIpsEvent ipsEvent, LineController line)
        {
            ISimpleIpsCommand cmd = ipsEvent.Message;
            RunJobCmd runCmd = cmd as RunJobCmd;
            LoadRunJobCmd loadRunCmd = cmd as LoadRunJobCmd;
            int code = 0;

            // StopJob only stops the current job and leaves code at 0.
            if (cmd is StopJobCmd)
            {
                line.StopCurrentJob();
            }
            else
            {
                // the job is found by name among the stored jobs
                string jobName = (runCmd != null) ? runCmd.JobName : loadRunCmd.JobName;
                // Any command that is not StopJob is treated as RunJob or LoadRunJob; when runCmd
                // is null the name comes from loadRunCmd. The job is looked up by that name.
                JobFileInfo job = JobFileInfo.FindJob(jobName);
                // A job name that is not found, or a job that fails to load, gives
                // UNABLE_LOAD_JOB, and no start is attempted.
                if (job == null || !line.LoadJob(job, false))
                {
                    code = ErrorAndWarningCodes.UNABLE_LOAD_JOB;
                }
                else if ((runCmd != null || loadRunCmd.AutoStartPrint) && !line.StartJob(new StartJobParams()))
                {
                    // Printing is started for RunJob, or for LoadRunJob when AutoStartPrint is
                    // set. A failed start gives UNABLE_RUN_JOB.
                    code = ErrorAndWarningCodes.UNABLE_RUN_JOB;
                }

                if (code != 0)
                {
                    ipsEvent.Proxy.SendMessage(cmd.Source, new ResultCmd(false, ErrorType.Warning, code, jobName));
                }
            }

            // The closing result carries the command name and is successful only when code stayed
            // 0.
            ipsEvent.Proxy.SendMessage(cmd.Source, new ResultCmd(code == 0, ErrorType.Unknown, 0, cmd.Name));
        }

        // start the remote XML job that RemoteXMLJobHelper loaded on the line
        private void OnStartRemoteXMLJob(Object eventData)
        {
            LineControllers[((StartRemoteXMLJobEvent)eventData).LineNumber - 1].StartJob(new StartJobParams());
        }

        //*****************************************************************************
        // purge remote xml jobs when a job of another type is loaded
        private void OnJobLoaded(Object eventData)
        {
            JobLoadedEvent ev = (JobLoadedEvent)eventData;
            // Loading a remote XML job keeps the stored remote XML jobs. Any other job type purges
            // them.
            if (ev.Job.Type != JobFileInfo.JobType.RemoteXML)
            {
                RemoteXMLJobHelper.PurgeRemoteXmlJobs();
            }
        }
    }
}
