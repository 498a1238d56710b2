/*
 * Configures one print controller as a Device inside SystemConfiguration: network addresses,
 * polling, stack light and alarm flags, IO and IO events, encoder, sensor, pens and pen groups.
 * BuildDependencies links it to its parent LineConfig and numbers it. Validate then adds four pens
 * if there are none and assigns pen letters. Many members dereference the line, so they need
 * BuildDependencies to have run first. A pen group covers a range of m_penConfigs given by a
 * 1-based FirstPen and NumberOfPens. SetDefaultPenDistances turns the stall geometry from
 * PenStallTypes into per-pen alignment values. ExtractHardwareType rebuilds the pens and groups
 * when firmware reports a different hardware type.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net;
using Tsg.Utilities;
using V4Communications;

namespace TIPSSystem.Configuration
{
    public class PrintControllerConfig : Device 
    {
        // set to default values in init method. Set in load method otherwise
        private int m_number;
        /// <summary>
        /// Null until BuildDependencies finds a parent LineConfig. GlobalPenConfig,
        /// ShortNameWithLine and GetPenOrder dereference it without a check.
        /// </summary>
        private LineConfig m_lineConfig;
        private MACAddress m_macAddress;
        private IPAddress m_ipAddress;
        private IPAddress m_ipMask;
        private IPAddress m_ipGateway;
        private bool m_useEmulator;
        private int m_statusPollingPeriod;
        private bool m_enableStackLight;
        private bool m_enableStackLightAlarmOnErrors;
        private bool m_enableStackLightAlarmOnWarnings;
        private bool m_enableBulkInkEmptyAlarm;
        private bool m_enableCommandLogging;
        private IOConfig m_ioConfig;
        private List<PenConfig> m_penConfigs;
        private List<PenGroupConfig> m_penGroupConfigs;
        /// <summary>
        /// Its IsPrintControllerDerivative result chooses the pen letter order and whether
        /// alignment values get mirrored. SetupDefaultPenGroups also uses it to look up the
        /// PrinterType.
        /// </summary>
        private JetHardware m_jetEngineTypeEx;
        private CommunicationConfig m_communicationConfig;
        private IOEventsConfig m_ioEventsConfig;
        /// <summary>
        /// ExtractHardwareType compares against this value to detect a hardware change, which
        /// triggers a full reset of pens and groups.
        /// </summary>
        private JetEngineHardwareType m_hardwareType;
        private PenIds m_penIds;

        public int Number
        {
            get { return m_number; }
            set { m_number = value; }
        }
        public int StatusPollingPeriod
        {
            get { return m_statusPollingPeriod; }
            set { m_statusPollingPeriod = value; }
        }
        public IOConfig IOConfig
        {
            get { return m_ioConfig; }
        }
        public List<PenConfig> PenConfigs
        {
            get { return m_penConfigs; }
        }
        public List<PenGroupConfig> PenGroupConfigs
        {
            get { return m_penGroupConfigs; }
        }
        public string ShortNameWithIPAddress
        {
            get { return string.Format("{0}: {1}", ShortName, IPAddress.ToString()); }
        }
        public LineConfig LineConfig
        {
            get { return m_lineConfig; }
        }
        public GlobalPenConfig GlobalPenConfig
        {
            get { return m_lineConfig.GlobalPenConfig; }
        }
        public BiDirectionalPrintConfig BiDirectionalPrintConfig
        {
            get { return m_lineConfig.BiDirectionalPrintConfig; }
        }
        public EncoderConfig Encoder
        {
            get;
            private set;
        }
        public SensorConfig Sensor
        {
            get;
            private set;
        }


        // Port/JetEngine#/Properties
        public string ShortName
        {
            get { return OemSettings.Current.GetJetEngineShortName(m_number); }
        }
        public string ShortNameWithLine
        {
            get 
            {
                return String.Format("L{0}.{1}", m_lineConfig.LineNumber, ShortName);
            }
        }
        public string LongName
        {
            get 
            {
                string name = ShortName;
                // Falls back to the IP address when Name is empty.
                name += ": " + ((Name.Length > 0) ? Name : IPAddress.ToString());
                return name;
            }
        }
        public MACAddress MACAddress
        {
            get { return m_macAddress; }
            set { m_macAddress = value; }
        }
        public IPAddress IPAddress
        {
            get { return m_ipAddress; }
            set { m_ipAddress = value; }
        }
        public IPAddress IPMask
        {
            get { return m_ipMask; }
            set { m_ipMask = value; }
        }
        public IPAddress IPGateway
        {
            get { return m_ipGateway; }
            set { m_ipGateway = value; }
        }
        public bool UseEmulator
        {
            get { return m_useEmulator; }
            set { m_useEmulator = value; }
        }
        public bool EnableStackLight
        {
            get { return m_enableStackLight; }
            set { m_enableStackLight = value; }
        }
        public bool EnableStackLightAlarmOnErrors
        {
            get { return m_enableStackLightAlarmOnErrors; }
            set { m_enableStackLightAlarmOnErrors = value; }
        }
        public bool EnableStackLightAlarmOnWarnings
        {
            get { return m_enableStackLightAlarmOnWarnings; }
            set { m_enableStackLightAlarmOnWarnings = value; }
        }
        public bool EnableBulkInkEmptyAlarm
        {
            get { return m_enableBulkInkEmptyAlarm; }
            set { m_enableBulkInkEmptyAlarm = value; }
        }
        public bool EnableCommandLogging
        {
            get { return m_enableCommandLogging; }
            set { m_enableCommandLogging = value; }
        }
        public JetHardware JetEngineType
        {
            get { return m_jetEngineTypeEx; }
            set { m_jetEngineTypeEx = value; }
        }
        public CommunicationConfig CommunicationConfig
        {
            get { return m_communicationConfig; }
        }
        public IOEventsConfig IOEventsConfig
        {
            get { return m_ioEventsConfig; }
        }
        public PenIds PenIds
        {
            get { return m_penIds; }
        }

        public PrintControllerConfig()
        {
            Init();
        }
        public void Init()
        {
            m_number = 0;
            m_lineConfig = null;
            m_macAddress = MACAddress.Empty;
            m_ipAddress = IPAddress.None;
            m_ipMask = IPAddress.Parse("255.255.255.0");
            m_ipGateway = new IPAddress(0);
            m_useEmulator = false;
            m_statusPollingPeriod = 1000;
            m_enableStackLight = false;
            m_enableStackLightAlarmOnErrors = false;
            m_enableStackLightAlarmOnWarnings = false;
            m_enableBulkInkEmptyAlarm = false;
            m_enableCommandLogging = false;
            m_penConfigs = new List<PenConfig>();
            m_penGroupConfigs = new List<PenGroupConfig>();
            m_ioConfig = new IOConfig();
            m_communicationConfig = new CommunicationConfig();
            m_ioEventsConfig = new IOEventsConfig();
            m_penIds = new PenIds();
            m_hardwareType = 0;
            m_jetEngineTypeEx = JetHW.Unknown;
            Encoder = new EncoderConfig();
            Sensor = new SensorConfig();
        }
        public override void Load(Serializer serializer)
        {
            base.Load(serializer);

            // An empty or missing MAC string maps to MACAddress.Empty rather than being parsed.
            string mac = serializer.Read("macAddress", "");
            if(mac.Length > 0)
            {
                m_macAddress = new MACAddress(mac);
            }
            else
            {
                m_macAddress = MACAddress.Empty;
            }
            m_useEmulator = serializer.Read("useEmulator", false);
            string ipString = serializer.Read("ipAddress", "255.255.255.255");
            // IPAddress.Parse throws FormatException on a malformed stored address, which stops
            // the load.
            m_ipAddress = IPAddress.Parse(ipString);
            ipString = serializer.Read("ipMask", "255.255.255.0");
            m_ipMask = IPAddress.Parse(ipString);
            ipString = serializer.Read("ipGateway", "0.0.0.0");
            m_ipGateway = IPAddress.Parse(ipString);
            m_statusPollingPeriod = serializer.Read("statusPollingPeriod", 1000);
            m_enableStackLight = serializer.Read("enableStackLight", false);
            m_enableStackLightAlarmOnErrors = serializer.Read("enableStackLightAlarmOnErrors", false);
            m_enableStackLightAlarmOnWarnings = serializer.Read("enableStackLightAlarmOnWarnings", false);
            m_enableBulkInkEmptyAlarm = serializer.Read("enableBulkInkEmptyAlarm", false);
            m_enableCommandLogging = serializer.Read("enableCommandLogging", false);
            // The parse is case-sensitive. A stored name that matches no JetEngineHardwareType
            // member throws ArgumentException.
            m_hardwareType = (JetEngineHardwareType)Enum.Parse(typeof(JetEngineHardwareType), serializer.Read("hardwareType", (JetEngineHardwareType.Unknown).ToString()), false);

            // The IO config must be loaded before the IO events, because the loop below clears
            // relay flags that this load sets.
            m_ioConfig.Load(serializer);												 						
            m_jetEngineTypeEx = (JetHW)serializer.Read("jetEngineTypeEx", JetHW.Unknown, typeof(JetHW));
            m_communicationConfig.Load(serializer);
            m_ioEventsConfig.Load(serializer);

            // If stack light io action assigned then it overrides the encoder output relay config
            // I need to check all the config items here because I don't know what order they are set
            foreach (OutputEventConfig outputEvent in m_ioEventsConfig.OutputEventConfigs.Values)
            {
                // Only enabled InkError or InkWarning events on outputs 1 and 2 clear a relay
                // flag. Events on any other output number change nothing.
                if (outputEvent.Enable)
                {
                    if ((OutputEventConfig.OutputAction.InkError == outputEvent.Action)
                        || (OutputEventConfig.OutputAction.InkWarning == outputEvent.Action))
                    {
                        if (outputEvent.OutputNumber == 1)
                        {
                            m_ioConfig.Output1RelayEnable = false;
                        }
                        if (outputEvent.OutputNumber == 2)
                        {
                            m_ioConfig.Output2RelayEnable = false;
                        }
                    }
                }
            }
            // Encoder and Sensor are read last. SetDefaultPenDistances depends on their Dpi and
            // ResolutionSelect.
            Encoder.Load(serializer);
            Sensor.Load(serializer);
        }

        public override void Save(Serializer serializer)
        {
            base.Save(serializer);

            serializer.Write("macAddress", m_macAddress.ToString());
            serializer.Write("useEmulator", m_useEmulator);
            serializer.Write("ipAddress", m_ipAddress.ToString());
            serializer.Write("ipMask", m_ipMask.ToString());
            serializer.Write("ipGateway", m_ipGateway.ToString());
            serializer.Write("statusPollingPeriod", m_statusPollingPeriod);
            serializer.Write("enableStackLight", m_enableStackLight);
            serializer.Write("enableStackLightAlarmOnErrors", m_enableStackLightAlarmOnErrors);
            serializer.Write("enableStackLightAlarmOnWarnings", m_enableStackLightAlarmOnWarnings);
            serializer.Write("enableBulkInkEmptyAlarm", m_enableBulkInkEmptyAlarm);
            serializer.Write("enableCommandLogging", m_enableCommandLogging);
            serializer.Write("hardwareType", m_hardwareType.ToString());
            // Copies the sensor's input 2 debounce into the IO debounce table before that table is
            // saved, so the sensor setting is persisted inside the IO section. This must stay
            // ahead of m_ioConfig.Save.
            m_ioConfig.InputsDebounceSelect[2] = Sensor.Input2Debounce;
            m_ioConfig.Save(serializer);
            // Written as a JetHW name, matching the typeof(JetHW) read in Load.
            serializer.Write("jetEngineTypeEx", ((JetHW)m_jetEngineTypeEx).ToString());
            m_communicationConfig.Save(serializer);
            m_ioEventsConfig.Save(serializer);

            Encoder.Save(serializer);
            Sensor.Save(serializer);


        }

        public override void BuildDependencies(SystemConfiguration systemConfiguration)
        {
            base.BuildDependencies(systemConfiguration);
            // The parent is found by ParentId. If it is missing or is not a LineConfig,
            // m_lineConfig stays null and Validate reports an error.
            Device device = SystemConfiguration.Devices.Find(ParentId);
            if (device != null && device is LineConfig)
            {
                m_lineConfig = (LineConfig)device;
                // The number is the controller's 1-based position in its line's list, in the order
                // BuildDependencies runs. For example, two controllers already present make this
                // one number 3. Each call appends this controller to that list.
                m_number = ((LineConfig)device).PrintControllerConfigs.Count + 1;
                ((LineConfig)device).PrintControllerConfigs.Add(this);
            }

        }

        public override void Validate(CallContext context)
        {
            base.Validate(context);

            // Validate  Print Controller Number
            if (m_number <= 0)
            {
                // The number stays 0 when BuildDependencies found no line, so this error usually
                // comes together with the line error below.
                context.AddError("Invalid ImagerNumber setting");
            }
            if (m_penConfigs.Count == 0)
            {
                // Pen configs don't exist, insert them
                for (int i = 1; i <= 4; i++)
                {
                    // Creates Pen 1 to Pen 4 as new devices parented to this controller's Guid,
                    // each registered and then linked through its own BuildDependencies.
                    PenConfig penConfig = new PenConfig();
                    penConfig.ParentId = Guid;
                    penConfig.Name = string.Format("Pen {0}", i);
                    SystemConfiguration.Devices.Add(penConfig);
                    penConfig.BuildDependencies(SystemConfiguration);
                }
            }
            // Validate line configuration setting
            if (m_lineConfig != null)
            {
                UpdatePenLetters();
            }
            else
            {
                context.AddError("Invalid line configuration setting");
            }
        }

        #region Stitch methods

        /// <summary>
        /// Letters are given by list position from GetPenOrder, so the pen list may hold at most
        /// four entries, the length of that array. Every pen also takes the line's default mounting
        /// direction.
        /// </summary>
        public void UpdatePenLetters()
        {
            if (null != m_lineConfig)
            {
                PenLetter[] penOrder = GetPenOrder();
                int index = 0;
                foreach (PenConfig pen in m_penConfigs)
                {
                    pen.PenLetter = penOrder[index++];
                    pen.PenDirection = m_lineConfig.DefaultPenMounting;
                }
            }
        }

        /// <summary>
        /// Applies the mirroring to every pen group, but only for print-controller-derivative
        /// hardware.
        /// </summary>
        public void SwapPenDistances()
        {
            if (!m_jetEngineTypeEx.IsPrintControllerDerivative())
            {
                return; // no need to swap anything since it's 1:1 mapping to jet heads
            }
            foreach (PenGroupConfig penGroup in m_penGroupConfigs)
            {
                SwapPenDistancesInPenGroup(penGroup);
            }
        }

        /// <summary>
        /// Mirrors the alignment values within a group so the first and last pens trade places. For
        /// example, [10, 20, 30] becomes [30, 20, 10]. Groups of 2, 3 or 4 pens are handled; any
        /// other count is left unchanged.
        /// </summary>
        public void SwapPenDistancesInPenGroup(PenGroupConfig penGroup)
        {
            if (!m_jetEngineTypeEx.IsPrintControllerDerivative())
            {
                return; // no need to swap anything since it's 1:1 mapping to jet heads
            }
            List<PenConfig> pensInGroup = GetPens(penGroup.FirstPen, penGroup.NumberOfPens);
            switch (pensInGroup.Count)
            {
                case 2:
                    {
                        SwapPenAlignments(pensInGroup, 0, 1);
                        break;
                    }
                case 3:
                    {
                        SwapPenAlignments(pensInGroup, 0, 2);
                        break;
                    }
                case 4:
                    {
                        SwapPenAlignments(pensInGroup, 0, 3);
                        SwapPenAlignments(pensInGroup, 1, 2);
                        break;
                    }
            }
        }

        private void SwapPenAlignments(List<PenConfig> pens, int index1, int index2)
        {
            int dist = pens[index1].AlignmentAdjustment;
            pens[index1].AlignmentAdjustment = pens[index2].AlignmentAdjustment;
            pens[index2].AlignmentAdjustment = dist;
        }

        /// <summary>
        /// For non-derivative hardware, the conveyor direction sets the order and rear mounting
        /// flips it. For example, RightToLeft with RearMount flips to left-to-right and gives C, D,
        /// B, A. Derivative hardware always uses A, B, C, D.
        /// </summary>
        public PenLetter[] GetPenOrder()
        {
            PenLetter[] penOrder;
            if (!m_jetEngineTypeEx.IsPrintControllerDerivative())
            {
                bool useLeftToRight;
                if (ConveyorDirection.LeftToRight == m_lineConfig.ConveyorDirection)
                {
                    useLeftToRight = true;
                }
                else
                {
                    useLeftToRight = false;
                }
                if (PenMounting.RearMount == m_lineConfig.DefaultPenMounting)
                {
                    // print in reverse order
                    useLeftToRight = !useLeftToRight;
                }
                if (useLeftToRight)
                {
                    // Old default drop order
                    penOrder = new PenLetter[] { PenLetter.C, PenLetter.D, PenLetter.B, PenLetter.A };
                }
                else
                {
                    penOrder = new PenLetter[] { PenLetter.B, PenLetter.D, PenLetter.C, PenLetter.A };
                }
                return penOrder;
            }
            else
            {
                return new PenLetter[] { PenLetter.A, PenLetter.B, PenLetter.C, PenLetter.D };
            }
        }

        /// <summary>
        /// Returns the 1-based position of the letter in the current order, or 0 if it is absent.
        /// For example, with order C, D, B, A, letter B gives 3.
        /// </summary>
        public int GetPenNumber(PenLetter penLetter)
        {
            PenLetter[] penOrder = GetPenOrder();
            int penNumber = 0;
            for (int i = 0; i < penOrder.Length; i++)
            {
                if (penOrder[i] == penLetter)
                {
                    penNumber = i + 1;
                    break;
                }
            }
            return penNumber;
        }

        /// <summary>
        /// This is the inverse of GetPenNumber. A number outside 1 to 4 returns PenLetter.None.
        /// </summary>
        public PenLetter GetPenLetter(int penNumber)
        {
            PenLetter penLetter = PenLetter.None;
            PenLetter[] penOrder = GetPenOrder();
            if (penNumber > 0 && penNumber <= penOrder.Length)
            {
                penLetter = penOrder[penNumber - 1];
            }

            return penLetter;
        }

        /// <summary>
        /// FirstPen is 1-based and must be at least 1. The range is cut off at the end of the pen
        /// list. For example, FirstPen 3 with 4 pens requested from a 4-pen list returns only the
        /// third and fourth pens.
        /// </summary>
        public List<PenConfig> GetPens(int firstPen, int numberOfPens)
        {
            List<PenConfig> pens = new List<PenConfig>();
            for (int pen = firstPen - 1, count = 0; pen < m_penConfigs.Count && count < numberOfPens; pen++, count++)
            {
                pens.Add(m_penConfigs[pen]);
            }

            return pens;
        }

        /// <summary>
        /// True only when the pen sits after the first position of the first group that contains
        /// it. The search stops at that group.
        /// </summary>
        public bool IsStitchedToPreviousPen(PenConfig testPen)
        {
            bool isStitched = false;
            bool penFound = false;
            foreach (PenGroupConfig penGroup in m_penGroupConfigs)
            {
                List<PenConfig> pens = GetPens(penGroup.FirstPen, penGroup.NumberOfPens);
                int penIndex = 0;
                foreach (PenConfig pen in pens)
                {
                    if (pen == testPen)
                    {
                        if (penIndex > 0)
                        {
                            isStitched = true;
                        }
                        penFound = true;
                        break;
                    }
                    penIndex++;
                }
                if (penFound)
                {
                    break;
                }
            }
            return isStitched;
        }
        /// <summary>
        /// penIndex is advanced before the comparison, so it holds the 1-based position. A match
        /// below the group size means another pen follows in the same group.
        /// </summary>
        public bool IsStitchedToNextPen(PenConfig testPen)
        {
            bool isStitched = false;
            bool penFound = false;
            foreach (PenGroupConfig penGroup in m_penGroupConfigs)
            {
                List<PenConfig> pens = GetPens(penGroup.FirstPen, penGroup.NumberOfPens);
                int penIndex = 0;
                foreach (PenConfig pen in pens)
                {
                    penIndex++;
                    if (pen == testPen)
                    {
                        if (penIndex < pens.Count)
                        {
                            isStitched = true;
                        }
                        penFound = true;
                        break;
                    }
                }
                if (penFound)
                {
                    break;
                }
            }
            return isStitched;
        }

        #endregion stitch methods

        /// <summary>
        /// Returns the first pen with this letter, or null if none has it.
        /// </summary>
        public PenConfig GetPenConfig(PenLetter penLetter)
        {
            PenConfig penConfig = null;
            foreach (PenConfig testPenConfig in m_penConfigs)
            {
                if (testPenConfig.PenLetter == penLetter)
                {
                    penConfig = testPenConfig;
                    break;
                }
            }
            return penConfig;
        }

        /// <summary>
        /// A stall ID of Unknown or a group with zero pens leaves the pens untouched.
        /// </summary>
        public void SetDefaultPenDistances(PenGroupConfig penGroup)
        {
            if ((PenStallIDs.Unknown == penGroup.PenStallID) || (0 == penGroup.NumberOfPens))
            {
                return;
            }

            // The indexer throws KeyNotFoundException for a stall ID that is not in
            // PenStallTypes.Current.
            PenStallType stallType = PenStallTypes.Current[penGroup.PenStallID];
            // Stall geometry is scaled by Dpi times 2, truncated to an integer, then divided by
            // ResolutionSelect + 1. For example, Dpi 300 and ResolutionSelect 0 with a spacing of
            // 1.0 give 600.
            double defaultSpacing = ((int)(stallType.PenSpacing * Encoder.Dpi * 2.0f)) / (Sensor.ResolutionSelect + 1);
            double defaultDelay = ((int)(stallType.LeadingEdgeDelay * Encoder.Dpi * 2.0f)) / (Sensor.ResolutionSelect + 1);

            int index = 0;
            List<PenConfig> pensInGroup = GetPens(penGroup.FirstPen, penGroup.NumberOfPens);
            foreach (PenConfig pen in pensInGroup)
            {
                // Pen i in the group gets the delay plus i spacings. With spacing 600 and delay d,
                // the pens get d, d+600, d+1200 and so on.
                pen.AlignmentAdjustment = (int)(index * defaultSpacing + defaultDelay);
                index++;
            }
            
            // Every setup except HP default pen group is print controller derivative so no need to check jet engine type
            if (ConveyorDirection.RightToLeft == LineConfig.ConveyorDirection || pensInGroup[0].PrintDirection )
            {
                SwapPenDistancesInPenGroup(penGroup);
            }
        }
        /// <summary>
        /// The inner break exits only the pen loop. If a pen lies in several groups, the last
        /// matching group is returned; if it lies in none, null is returned.
        /// </summary>
        public PenGroupConfig GetPenGroupConfig(PenConfig penConfig)
        {
            PenGroupConfig penGroupConfig = null;
            foreach (PenGroupConfig testPenGroupConfig in m_penGroupConfigs)
            {
                List<PenConfig> pensInGroup = GetPens(testPenGroupConfig.FirstPen, testPenGroupConfig.NumberOfPens);
                foreach (PenConfig pen in pensInGroup)
                {
                    if (pen == penConfig)
                    {
                        penGroupConfig = testPenGroupConfig;
                        break;
                    }
                }
            }
            return penGroupConfig;
        }
        public JetEngineHardwareType GetHardwareType()
        {
            return m_hardwareType;
        }
        /// <summary>
        /// Derives the hardware type from the firmware version. When it matches the stored type,
        /// nothing is reset and the stored value is returned.
        /// </summary>
        public JetEngineHardwareType ExtractHardwareType(uint currentFirmwareVersion)
        {
            JetEngineHardwareType hardwareType = Imager.GetHardwareType(currentFirmwareVersion);
            if (m_hardwareType != hardwareType )
            {   
                // The jet engine type must be updated before SetupDefaultPenGroups, which looks up
                // the PrinterType by JetEngineType.
                m_jetEngineTypeEx = JetHardware.GetDefault(hardwareType);
                m_hardwareType = hardwareType;
                foreach (PenConfig penConfig in m_penConfigs)
                {
                    penConfig.Init();
                }
                SetupDefaultPenGroups();
                UpdatePenLetters();
            }
            return m_hardwareType;
        }

        /// <summary>
        /// True when at least one input or output event is enabled. Outputs are checked only if no
        /// input is enabled.
        /// </summary>
        public bool CanEnableIOControl()
        {
            bool canEnableIO = false;
            foreach (InputEventConfig inputEvent in m_ioEventsConfig.InputEventConfigs.Values)
            {
                if (inputEvent.Enable)
                {
                    canEnableIO = true;
                    break;
                }

            }
            if (!canEnableIO)
            {
                foreach (OutputEventConfig outputEvent in m_ioEventsConfig.OutputEventConfigs.Values)
                {
                    if (outputEvent.Enable)
                    {
                        canEnableIO = true;
                        break;
                    }

                }
            }
            return canEnableIO;
        }

        /// <summary>
        /// Drops every existing group from the device registry and from the list, then builds new
        /// groups. If the current JetEngineType has no PrinterType entry, the controller is left
        /// with no groups.
        /// </summary>
        public void SetupDefaultPenGroups()
        {
            foreach (PenGroupConfig penGroup in PenGroupConfigs)
            {
                SystemConfiguration.Devices.Remove(penGroup.Guid);
            }
            PenGroupConfigs.Clear();

            if (PrinterTypes.Current.Contains((JetHW)(this.JetEngineType)))
            {
                if (OemSettings.Current.IpsSolo) //Port->default one database stall print heads.
                {
                    // Solo mode always uses a single HP Industrial group that powers pen 1 with
                    // PrintDirection false, whatever the printer type lists.
                    PenGroupConfig penGroup = new PenGroupConfig();
                    penGroup.PenStallID = PenStallIDs.HP_Industrial;
                    penGroup.Name = penGroup.PenStallID.ToString();
                    penGroup.ParentId = Guid;
                    penGroup.Enabled = true;
                    SystemConfiguration.Devices.Add(penGroup);
                    penGroup.BuildDependencies(SystemConfiguration);
                    SetDefaultPenDistances(penGroup);
                    PenGroupConfigs[0].NumberOfPens = 1;
                    PenGroupConfigs[0].FirstPen =1;
                    
                    PenConfigs[0].PowerEnable = true;
                    PenConfigs[0].PrintDirection = false;
                }
                else
                {
                    PrinterType printerType = PrinterTypes.Current[(JetHW)JetEngineType];

                    int startPen = 1;

                    // get the stall assemblies and distance delays from the printer type and use them to 
                    // setup the pen config objects
                    foreach (PenStallAssemlby stallAssembly in printerType.StallInfo)
                    {
                        PenGroupConfig penGroup = new PenGroupConfig();
                        penGroup.PenStallID = stallAssembly.StallID;
                        penGroup.Name = penGroup.PenStallID.ToString();
                        penGroup.FirstPen = startPen;
                        penGroup.NumberOfPens = stallAssembly.NumberOfPens;
                        penGroup.ParentId = Guid;
                        SystemConfiguration.Devices.Add(penGroup);
                        penGroup.BuildDependencies(SystemConfiguration);
                        SetDefaultPenDistances(penGroup);
                        foreach (PenConfig penConfig in GetPens(penGroup.FirstPen, penGroup.NumberOfPens))
                        {
                            penConfig.PowerEnable = true;
                        }
                        startPen += penGroup.NumberOfPens;
                    }

                }
            }
        }
        /// <summary>
        /// Removes the group from the list and the registry, then turns off power on the pens it
        /// covered. The pens themselves remain.
        /// </summary>
        public void RemovePenGroup(PenGroupConfig penGroup)
        {
			PenGroupConfigs.Remove(penGroup);
			SystemConfiguration.Devices.Remove(penGroup.Guid);
            List<PenConfig> pens = GetPens(penGroup.FirstPen, penGroup.NumberOfPens);
            foreach (PenConfig pen in pens)
            {
				pen.PowerEnable = false;
            }
        }
     }
}
