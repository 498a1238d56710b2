/*
 * Configures one printing line as a Device. It covers conveyor and pen direction, vertical
 * resolution, double-speed printing, page sync, pause and print-limit flags, serial port settings,
 * the last job printed, and the line's print controllers. Load and Save handle the base Device
 * fields first, then this class's own keys, with enums kept as names. They finish by passing the
 * same serializer to GlobalPenConfig and BiDirectionalPrintConfig. AddPrintController creates a
 * controller and four pens as devices in the parent SystemConfiguration, linking them by ParentId
 * GUIDs. IsConfiguredForRemoteStart checks each controller's input events for inputs 5 or 6 wired
 * to job start and stop alerts.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Xml.Serialization;
using TIPSSystem.Properties;
using TIPSSystem.Xml;
using Tsg.Core.Xml;
using Tsg.Utilities;
using TIPSSystem.DynamicData;
using TIPSSystem.Jobs;

namespace TIPSSystem.Configuration
{
    public class LineConfig : Device
    {
        /// <summary>
        /// AddPrintController registers new controllers in SystemConfiguration.Devices, not in this
        /// list directly.
        /// </summary>
        private List<PrintControllerConfig> m_printControllerConfigs;
        private int m_lineNumber;
        private ConveyorDirection m_conveyorDirection;
        private PenDirection m_defaultPenMounting;
        private VerticalResolution m_verticalResolution;
        private bool m_enableDoubleSpeedPrinting;
        private bool m_enablePageSyncChecking;
        private int m_pageSyncTolerance;
        /// <summary>
        /// Has no setter; Init creates a new instance and Load and Save pass the serializer through
        /// to it.
        /// </summary>
        private GlobalPenConfig m_globalPenConfig;
        private bool m_useLineConfigurationScript;
        private bool m_disableCounterMismatchWarning;

        private bool m_enablePausePrint;
        private bool m_enablePrintLimitEntry;
        private BiDirectionalPrintConfig m_biDirectionalPrintConfig;

        #region Properties
        
        //shall not be part of serialization as it is assigned during load configuration 
        [XmlIgnore]
        public int LineNumber
        {
            get { return m_lineNumber; }
            set { m_lineNumber = value; }
        }

        public List<PrintControllerConfig> PrintControllerConfigs
        {
            get { return m_printControllerConfigs; }
        }

        public ConveyorDirection ConveyorDirection
        {
            get { return m_conveyorDirection; }
            set { m_conveyorDirection = value;  }
        }

        public PenDirection DefaultPenMounting
        {
            get { return m_defaultPenMounting; }
            set { m_defaultPenMounting = value; }
        }

        
        [XmlIgnore]
        public string ShortName
        {
            // Fills the resource label's format placeholder with the line number.
            get { return string.Format(Resources.LineNumberLabel, m_lineNumber); }
        }

        [XmlIgnore]
        public string LongName
        {
            get { return string.Format("{0} ({1})", ShortName, Name); }
        }

        [XmlIgnore]
        public ComPortConfig SerialConfig { get; set; }
        

        [XmlIgnore]
        public GlobalPenConfig GlobalPenConfig
        {
            get { return m_globalPenConfig; }
        }

        /// <summary>
        /// XmlIgnore only affects System.Xml.Serialization; Load and Save still persist this value
        /// through Serializer.
        /// </summary>
        [XmlIgnore]
        public VerticalResolution VerticalResolution
        {
            get{return m_verticalResolution;}
            set{m_verticalResolution = value;}
        }

        [XmlIgnore]
        public bool EnableDoubleSpeedPrinting
        {
            get { return m_enableDoubleSpeedPrinting; }
            set { m_enableDoubleSpeedPrinting = value; }
        }

        public bool EnablePageSyncChecking
        {
            get { return m_enablePageSyncChecking; }
            set { m_enablePageSyncChecking = value; }
        }

        [XmlIgnore]
        public int PageSyncTolerance
        {
            get { return m_pageSyncTolerance; }
            set { m_pageSyncTolerance = value; }
        }

        [XmlIgnore]
        public bool UseLineConfigurationScript
        {
            get{ return m_useLineConfigurationScript; }
            set{ m_useLineConfigurationScript = value; }
        }

        [XmlIgnore]
        public bool DisableCounterMismatchWarning
        {
            get { return m_disableCounterMismatchWarning; }
            set { m_disableCounterMismatchWarning = value; }
        }	

        #endregion
        [XmlIgnore]
        public bool EnablePausePrint
        {
            get { return m_enablePausePrint; }
            set { m_enablePausePrint = value; }
        }

        public bool EnablePrintLimitEntry
        {
            get { return m_enablePrintLimitEntry; }
            set { m_enablePrintLimitEntry = value; }
        }

        [XmlIgnore]
        public BiDirectionalPrintConfig BiDirectionalPrintConfig
        {
            get { return m_biDirectionalPrintConfig; }
        }

        [XmlIgnore]
        public JobFileInfo LastJobPrinting { get; set; }

        #region Constructors
        public LineConfig()
        {
            Init();
        }
        #endregion

        #region Methods
        public void Init()
        {
            // Init replaces the controller list and all child objects with new instances, so
            // references taken earlier no longer reflect this line.
            m_lineNumber = 0;
            m_printControllerConfigs = new List<PrintControllerConfig>();
            m_conveyorDirection = ConveyorDirection.LeftToRight;
            m_defaultPenMounting = PenDirection.Up;
            m_globalPenConfig = new GlobalPenConfig();
            m_verticalResolution = VerticalResolution.DPI_600;
            m_enableDoubleSpeedPrinting = false;
            // The page sync default comes from the current OEM settings rather than a constant;
            // Load uses the same fallback.
            m_enablePageSyncChecking = OemSettings.Current.DefaultPageSyncChecking;
            m_pageSyncTolerance = 150;
            m_useLineConfigurationScript = false;
            m_disableCounterMismatchWarning = false;
            m_enablePausePrint = false;
            m_enablePrintLimitEntry = false;
            // These values (115200 baud, 8 data bits, no parity, one stop bit) remain whenever
            // Load finds no "SerialConfig" section.
            SerialConfig = new ComPortConfig
            {
                BaudRate = 115200, 
                DataBits = 8, 
                Parity = System.IO.Ports.Parity.None, 
                StopBits = System.IO.Ports.StopBits.One
            };
            m_biDirectionalPrintConfig = new BiDirectionalPrintConfig();
            LastJobPrinting = new JobFileInfo();
         }

        public override void Load(Serializer serializer)
        {
            // Base Device fields are read first, in the same order Save writes them.
            base.Load(serializer);    

            // Enum.Parse with ignoreCase true accepts names in any letter case. A name that
            // matches no member throws ArgumentException and ends Load at this point.
            m_conveyorDirection = (ConveyorDirection)Enum.Parse(typeof(ConveyorDirection), serializer.Read("conveyorDirection", ConveyorDirection.LeftToRight.ToString()), true);
            m_defaultPenMounting = (PenDirection)Enum.Parse(typeof(PenDirection), serializer.Read("defaultPenMounting", PenDirection.Up.ToString()), true);
            m_verticalResolution = (VerticalResolution)Enum.Parse(typeof(VerticalResolution), serializer.Read("verticalResolution", VerticalResolution.DPI_600.ToString()), true);
            m_enableDoubleSpeedPrinting = serializer.Read("enableDoubleSpeedPrinting", false);
            m_enablePageSyncChecking = serializer.Read("enablePageSyncChecking", OemSettings.Current.DefaultPageSyncChecking);
            m_pageSyncTolerance = serializer.Read("pageSyncTolerance", 150);
            m_useLineConfigurationScript = serializer.Read("useLineConfigurationScript", false);
            m_disableCounterMismatchWarning = serializer.Read("disableCounterMismatchWarning", false);
            m_enablePausePrint = serializer.Read("enablePausePrint", false);
            m_enablePrintLimitEntry = serializer.Read("enablePrintLimitEntry", false);

            LastJobPrinting.JobName = serializer.Read("lastJobPrintingName", "");
            LastJobPrinting.JobPath = serializer.Read("lastJobPrintingPath", "");
            // Location and Type are read through the type-aware Read overload, while Save writes
            // them as enum names with ToString.
            LastJobPrinting.Location =
                (JobFileInfo.JobLocation)
                    serializer.Read("lastJobPrintingLocation", JobFileInfo.JobLocation.Unknown, typeof(JobFileInfo.JobLocation));
            LastJobPrinting.Type =
                (JobFileInfo.JobType)
                    serializer.Read("lastJobPrintingJobType", JobFileInfo.JobType.Unknown, typeof(JobFileInfo.JobType)); 

            // Save always writes this section. Reading it only when present leaves the Init serial
            // defaults for files that lack it.
            if (serializer.IsSectionExists("SerialConfig"))
            {
                serializer.ReadObject("SerialConfig", SerialConfig);                
            }
            // The pen and bidirectional settings are read from the same serializer after the line
            // keys, mirroring the end of Save.
            m_globalPenConfig.Load(serializer);
            m_biDirectionalPrintConfig.Load(serializer);
        }
        

        public override void Save(Serializer serializer)
        {
            base.Save(serializer);
            serializer.Write("conveyorDirection", m_conveyorDirection.ToString());
            serializer.Write("defaultPenMounting", m_defaultPenMounting.ToString());
            serializer.Write("verticalResolution", m_verticalResolution.ToString());
            serializer.Write("enableDoubleSpeedPrinting", m_enableDoubleSpeedPrinting);
            serializer.Write("enablePageSyncChecking", m_enablePageSyncChecking);
            serializer.Write("pageSyncTolerance", m_pageSyncTolerance);
            serializer.Write("useLineConfigurationScript", m_useLineConfigurationScript);
            serializer.Write("disableCounterMismatchWarning", m_disableCounterMismatchWarning);
            serializer.Write("enablePausePrint", m_enablePausePrint);
            serializer.Write("enablePrintLimitEntry", m_enablePrintLimitEntry);
            serializer.Write("lastJobPrintingName", LastJobPrinting.JobName);
            serializer.Write("lastJobPrintingPath", LastJobPrinting.JobPath);
            serializer.Write("lastJobPrintingLocation", LastJobPrinting.Location.ToString());
            serializer.Write("lastJobPrintingJobType", LastJobPrinting.Type.ToString());   
            serializer.WriteObject("SerialConfig", SerialConfig);
            m_globalPenConfig.Save(serializer);
            m_biDirectionalPrintConfig.Save(serializer);
        }

        public override void BuildDependencies(SystemConfiguration systemConfiguration)
        {
            base.BuildDependencies(systemConfiguration);            
        }

        public void AddPrintController(int pcNumber, MACAddress macAddress, IPAddress ipAddress, IPAddress ipMask, IPAddress ipGateway)
        {
            // The new controller gets the given network settings and a print-controller hardware
            // type, and is linked to this line through ParentId.
            PrintControllerConfig printControllerConfig = new PrintControllerConfig();
            printControllerConfig.Number = pcNumber;
            printControllerConfig.MACAddress = macAddress;
            printControllerConfig.IPAddress = ipAddress;
            printControllerConfig.IPMask = ipMask;
            printControllerConfig.IPGateway = ipGateway;
            printControllerConfig.JetEngineType = new JetHardware(JetHW.PrintController);
            printControllerConfig.ParentId = Guid;
            // The controller is added to the shared device list of the system configuration, so
            // this method needs SystemConfiguration to be set already.
            this.SystemConfiguration.Devices.Add(printControllerConfig);
            // Creates four pens, "Pen 1" to "Pen 4", each parented to the new controller. Pen 1
            // disables 0 pixels and the others disable 4.
            for (int i =1; i <= 4; i++)
            {
                PenConfig penConfig = new PenConfig();
                penConfig.Name = string.Format("Pen {0}", i);
                penConfig.ParentId = printControllerConfig.Guid;
                // Each pen is in the device list before its BuildDependencies call, which is given
                // the whole system configuration.
                this.SystemConfiguration.Devices.Add(penConfig);
                penConfig.PixelsToDisable = (i == 1) ? 0 : 4;
                penConfig.BuildDependencies(this.SystemConfiguration);
            }
            // The controller's dependencies are built only after all four pens are registered.
            // Default pen groups and pen letters are then set up, followed by validation with a
            // fresh CallContext.
            printControllerConfig.BuildDependencies(this.SystemConfiguration);
            printControllerConfig.SetupDefaultPenGroups();
            printControllerConfig.UpdatePenLetters();
            CallContext context = new CallContext();
            printControllerConfig.Validate(context);
        }

        /// <summary>
        /// True only when checking is enabled and the line has more than one controller. Enabled
        /// with a single controller gives false.
        /// </summary>
        public bool IsPageSyncCheckingEnabled()
        {
            bool returnValue = false;
            if (m_enablePageSyncChecking == true && m_printControllerConfigs.Count > 1 )
               returnValue = true;

            return returnValue;
        }
        #endregion

        /// <summary>
        /// Searches every controller's enabled input events for a remote start/stop setup and
        /// returns true at the first match, otherwise false.
        /// </summary>
        public bool IsConfiguredForRemoteStart()
        {
            bool returnValue = false;
            foreach (PrintControllerConfig printControllerConfig in PrintControllerConfigs)
            {
                foreach (InputEventConfig inputEventConfig in printControllerConfig.IOEventsConfig.InputEventConfigs.Values)
                {
                    if (inputEventConfig.Enable == true)
                    {
                        // Only inputs 5 and 6 are considered; these are the two external inputs
                        // set up by IOEventsConfig defaults.
                        if (inputEventConfig.InputNumber == 5 || inputEventConfig.InputNumber == 6)
                        {
                            int startIndex = Array.IndexOf(inputEventConfig.LeadingEdgeActions, InputEventConfig.InputAction.Alert);
                            int stopIndex = Array.IndexOf(inputEventConfig.TrailingEdgeActions, InputEventConfig.InputAction.Alert);
                            // Alert must appear on both the leading and trailing edge lists, at
                            // any position.
                            if (startIndex != -1 && stopIndex != -1)
                            {
                                // The IDs differ from the plain Alert value only when the edge's
                                // alert text exactly matches a marker string.
                                int startJobId = InputEventConfig.ActionToId(InputEventConfig.InputAction.Alert, inputEventConfig.LeadingEdgeAlertText);
                                int stopJobId = InputEventConfig.ActionToId(InputEventConfig.InputAction.Alert, inputEventConfig.TrailingEdgeAlertText);
                                // Example: leading text StartJobAlert and trailing text
                                // StopJobAlert give ExtOffset + 1 and ExtOffset + 2, which returns
                                // true. The swapped pairing is accepted too.
                                if ((startJobId == InputEventConfig.AlertStartJobID && stopJobId == InputEventConfig.AlertStopJobID)
                                    || (startJobId == InputEventConfig.AlertStopJobID && stopJobId == InputEventConfig.AlertStartJobID))
                                    return true;
                            }
                        }
                    }
                }
            }
            return returnValue;
        }
    }
}
