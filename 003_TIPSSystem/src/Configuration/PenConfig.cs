using Tsg.Utilities;

using TIPSSystem.Properties;

namespace TIPSSystem.Configuration
{
	/// <summary>
	/// This class holds the configuration for a pen
	/// </summary>
	public class PenConfig : Device
	{
		private PenLetter			m_penLetter;
		private PenDirection		m_penDirection;
		private InkSupplyType		m_inkSupplyType;
		private double				m_distanceFromSensor;
		private int					m_alignmentAdjustment;
		private int					m_pixelsToDisable;
		private double				m_reverseDistanceFromSensor;
		private int					m_reverseAlignmentAdjustment;
		private bool				m_autoCal;
		private bool				m_powerEnable;
		private bool				m_purgeEnable;
		private bool				m_sparseSpitEnable;
		private bool				m_warmingPulseEnable;
		private bool				m_pixelCounterEnable;
		private bool				m_enableAutomaticPenVoltageReprogramming;
		private float				m_driveVoltage;
		private uint				m_tempA2DThreshold;
		private float				m_firePulseLength;
		private uint				m_warmingPulseLength;
		private uint				m_subFireInterval;
		private bool				m_printDirection;
		private uint				m_powerUpDelay;
		private DriveParametersType m_driveParametersType;
		private int                 m_shiftSensorOffset;
        private uint                m_firstImagePixel;
        private byte                m_firstImageSubPixel;
        private int                 m_lockInkCartridgeTypeId;

        /// <summary>
        /// Gets or sets the pen letter
        /// </summary>
        public PenLetter PenLetter
        {
            get { return m_penLetter; }
            set { m_penLetter = value; }
        }

        /// <summary>
        /// Gets or sets the pen direction
        /// </summary>
        public PenDirection PenDirection
        {
            get { return m_penDirection; }
            set { m_penDirection = value; }
        }

        /// <summary>
        /// Gets or sets the ink supply type
        /// </summary>
        public InkSupplyType InkSupplyType
        {
            get { return m_inkSupplyType; }
            set { m_inkSupplyType = value; }
        }

        /// <summary>
        /// Gets or sets distance (in case of tilted variable pen raft)
        /// </summary>
        public double DistanceFromSensor
        {
            get { return m_distanceFromSensor; }
            set { m_distanceFromSensor = value; }
        }

        /// <summary>
        /// Gets or sets the alignment adjustment amount
        /// </summary>
        public int AlignmentAdjustment
        {
            get { return m_alignmentAdjustment; }
            set { m_alignmentAdjustment = value; }
        }

        /// <summary>
        /// Gets or sets distance (in case of tilted variable pen raft)
        /// </summary>
        public double ReverseDistanceFromSensor
        {
            get { return m_reverseDistanceFromSensor; }
            set { m_reverseDistanceFromSensor = value; }
        }

        /// <summary>
        /// Gets or sets the alignment adjustment amount
        /// </summary>
        public int ReverseAlignmentAdjustment
        {
            get { return m_reverseAlignmentAdjustment; }
            set { m_reverseAlignmentAdjustment = value; }
        }

        /// <summary>
        /// Gets or sets the pixels to disable
        /// </summary>
        public int PixelsToDisable
        {
            get { return m_pixelsToDisable; }
            set { m_pixelsToDisable = value; }
        }

        /// <summary>
        /// Gets or sets auto cal enable
        /// </summary>
        public bool AutoCal
        {
            get { return m_autoCal; }
            set { m_autoCal = value; }
        }

        /// <summary>
        /// Gets or sets pen power enable
        /// </summary>
        public bool PowerEnable
        {
            get { return m_powerEnable; }
            set { m_powerEnable = value; }
        }

        /// <summary>
        /// Gets or sets purge enable
        /// </summary>
        public bool PurgeEnable
        {
            get { return m_purgeEnable; }
            set { m_purgeEnable = value; }
        }

        /// <summary>
        /// Gets or sets sparse spit enable
        /// </summary>
        public bool SparseSpitEnable
        {
            get { return m_sparseSpitEnable; }
            set { m_sparseSpitEnable = value; }
        }

        /// <summary>
        /// Gets or sets warming pulse enable
        /// </summary>
        public bool WarmingPulseEnable
        {
            get { return m_warmingPulseEnable; }
            set { m_warmingPulseEnable = value; }
        }

        /// <summary>
        /// Gets or sets pixel counter enable
        /// </summary>
        public bool PixelCounterEnable
        {
            get { return m_pixelCounterEnable; }
            set { m_pixelCounterEnable = value; }
        }

        /// <summary>
        /// Gets or sets automatic pen voltage reprogramming enable
        /// </summary>
        public bool EnableAutomaticPenVoltageReprogramming
        {
            get { return m_enableAutomaticPenVoltageReprogramming; }
            set { m_enableAutomaticPenVoltageReprogramming = value; }
        }

        /// <summary>
        /// Gets or sets the drive voltage amount
        /// </summary>
        public float DriveVoltage
        {
            get { return m_driveVoltage; }
            set { m_driveVoltage = value; }
        }

        /// <summary>
        /// Gets or sets the temperature threshold A2D amount
        /// </summary>
        public uint TempA2DThreshold
        {
            get { return m_tempA2DThreshold; }
            set { m_tempA2DThreshold = value; }
        }

        /// <summary>
        /// Gets or sets the fire pulse duration amount
        /// </summary>
        public float FirePulseLength
        {
            get { return m_firePulseLength; }
            set { m_firePulseLength = value; }
        }

        /// <summary>
        /// Gets or sets the warming pulse duration amount
        /// </summary>
        public uint WarmingPulseLength
        {
            get { return m_warmingPulseLength; }
            set { m_warmingPulseLength = value; }
        }

        /// <summary>
        /// Gets or sets the fire sub-interval amount
        /// </summary>
        public uint SubFireInterval
        {
            get { return m_subFireInterval; }
            set { m_subFireInterval = value; }
        }

        /// <summary>
        /// Gets or sets print direction
        /// </summary>
        public bool PrintDirection
        {
            get { return m_printDirection; }
            set { m_printDirection = value; }
        }

        /// <summary>
        /// Gets or sets the delay in microseconds after the pen is powered on
        /// and before the rendering of the rows of data begins
        /// </summary>
        public uint PowerUpDelay
        {
            get { return m_powerUpDelay; }
            set { m_powerUpDelay = value; }
        }

        // Implements PowerUpDelayEnabled property
        public bool PowerUpDelayEnabled
        {
            get
            {
                // Any nonzero PowerUpDelay reads as enabled, not just the 250 written by the
                // setter.
                if (m_powerUpDelay == 0)
                    return false;

                return true;
            }

            set
            {
                // Enabling always stores 250 and overwrites any other nonzero PowerUpDelay;
                // disabling stores 0, so a custom delay cannot survive an off/on toggle.
                m_powerUpDelay = value? 250U : 0U;
            }
        }

        /// <summary>
        /// Gets or sets the drive parameters type
        /// </summary>
        public DriveParametersType DriveParametersType
        {
            get { return m_driveParametersType; }
            set { m_driveParametersType = value; }
        }

        /// <summary>
        /// Gets or sets the shift sensor offset amount
        /// </summary>
        public int ShiftSensorOffset
        {
            get { return m_shiftSensorOffset; }
            set { m_shiftSensorOffset = value; }
        }

        /// <summary>
        /// Gets or sets the first image pixel amount
        /// </summary>
        public uint FirstImagePixel
        {
            get { return m_firstImagePixel; }
            set { m_firstImagePixel = value; }
        }

        /// <summary>
        /// Gets or sets the first image subpixel amount
        /// </summary>
        public byte FirstImageSubPixel 
        {
            get { return m_firstImageSubPixel; }
            set { m_firstImageSubPixel = value; }
        }

        public string PenLabel
        {
            get { return string.Format(Resources.PenLabel, m_penLetter.ToString()); }
        }

        /// <summary>
        /// The Ink Cartridge type that the pen can accept.  Used for pens that 
        /// can only take a specific type of cart.
        /// 
        /// The default for systems using conventional cartridges is no lock.
        /// </summary>
		public int LockInkCartridgeTypeId
        {
            get { return m_lockInkCartridgeTypeId; }
            set { m_lockInkCartridgeTypeId = value; }
        }

        /// <summary>
        /// The constructor
        /// </summary>
        public PenConfig()
		{
			Init();
		}

		/// <summary>
		/// Resets every field to its default; Load uses mostly the same defaults for missing keys,
		/// with the exceptions noted there.
		/// </summary>
		public void Init()
		{
			m_penLetter						= PenLetter.None;
			m_penDirection					= PenDirection.Up;
            // The ink supply type and drive voltage defaults come from the current OEM settings
            // rather than constants, so they follow the OEM configuration in effect when Init
            // runs.
            m_inkSupplyType                 = OemSettings.Current.DefaultInkSupplyType;
            m_distanceFromSensor			= 1.0;
			m_alignmentAdjustment			= 0;
			m_pixelsToDisable				= 0;
			// The reverse distance and reverse adjustment both default to -1, unlike the forward
			// values of 1.0 and 0.
			m_reverseDistanceFromSensor	= -1.0;
			m_reverseAlignmentAdjustment	= -1;
			m_autoCal						= false;
			m_powerEnable					= false;
			m_purgeEnable					= true;
			m_sparseSpitEnable				= false;
			m_warmingPulseEnable			= false;
			m_pixelCounterEnable			= true;
            m_enableAutomaticPenVoltageReprogramming = true;
            m_driveVoltage                  = OemSettings.Current.DefaultDriveVoltage;
            m_tempA2DThreshold				= 35; 
			m_firePulseLength				= 1.9f;
			m_warmingPulseLength			= 750;
			m_subFireInterval				= 12;
            m_printDirection                = false;
            m_powerUpDelay                  = 0;
			m_driveParametersType			= DriveParametersType.Default;
            m_firstImagePixel               = 0;
            m_firstImageSubPixel            = 0;
			m_shiftSensorOffset				= 0;
            m_lockInkCartridgeTypeId        = 0;
		}

        /// <summary>
        /// Loads class fields from storage
        /// </summary>
        /// <param name="serializer">the serializer object</param>
        public override void Load(Serializer serializer)
		{
			// The base class is loaded first, so ParentId and the other base fields are set before
			// this class's fields.
			base.Load(serializer);

			m_penLetter						= (PenLetter)		serializer.Read("penLetter", PenLetter.None, typeof(PenLetter));
			m_penDirection					= (PenDirection)	serializer.Read("penDirection", PenDirection.Up, typeof(PenDirection));
            m_inkSupplyType                 = (InkSupplyType)   serializer.Read("inkSupplyType", OemSettings.Current.DefaultInkSupplyType, typeof(InkSupplyType));
            m_distanceFromSensor			= (double)			serializer.Read("distanceFromSensor", 1.0);
			m_alignmentAdjustment			= (int)				serializer.Read("alignmentAdjustment", 0);
			m_pixelsToDisable				= (int)				serializer.Read("pixelsToDisable", 0);
			m_reverseDistanceFromSensor		= (double)			serializer.Read("reverseDistanceFromSensor", -1.0);
			m_reverseAlignmentAdjustment	= (int)				serializer.Read("reverseAlignmentAdjustment", -1);
			m_autoCal						= (bool)			serializer.Read("autoCal", false);
			// A missing powerEnable key loads as true, while Init sets false, so a loaded pen and
			// a new pen differ here.
			m_powerEnable					= (bool)			serializer.Read("powerEnable", true);
			m_purgeEnable					= (bool)			serializer.Read("purgeEnable", true);
			m_sparseSpitEnable				= (bool)			serializer.Read("sparseSpitEnable", false);
			m_warmingPulseEnable			= (bool)			serializer.Read("warmingPulseEnable", false);
			m_pixelCounterEnable			= (bool)			serializer.Read("pixelCounterEnable", true);
            m_enableAutomaticPenVoltageReprogramming = (bool)   serializer.Read("enableAutomaticPenVoltageReprogramming", true);
            // Floats and uints are passed as double defaults and cast back, matching Save, which
            // writes them as doubles. For example 1.9f is read back as about 1.9000000953674316
            // before narrowing to float again.
            m_driveVoltage                  = (float)           serializer.Read("driveVoltage", (double)OemSettings.Current.DefaultDriveVoltage);
            // The default is passed as uint here, while Save writes a double for this key; the
            // cast back to uint relies on what Read returns for the stored value.
            m_tempA2DThreshold				= (uint)			serializer.Read("tempA2DThreshold", (uint)35);
			m_firePulseLength				= (float)			serializer.Read("firePulseLength", (double)1.9f);
			m_warmingPulseLength			= (uint)			serializer.Read("warmingPulseLength", (uint)750);
			m_subFireInterval				= (uint)			serializer.Read("subFireInterval", (uint)12);
			m_printDirection				= (bool)			serializer.Read("printDirection", false);
			m_powerUpDelay					= (uint)			serializer.Read("powerUpDelay", (uint)0);
			// A missing driveParametersType loads as Unknown, while Init uses Default.
			m_driveParametersType			= (DriveParametersType)serializer.Read(
				"driveParametersType", DriveParametersType.Unknown, typeof(DriveParametersType));
			// FirstImagePixel, FirstImageSubPixel and ShiftSensorOffset are neither read here nor
			// written in Save, so after Load they keep whatever values they held before.
			m_lockInkCartridgeTypeId        = (int)             serializer.Read("lockInkCartridgeTypeId", 0);
		}

		/// <summary>
		/// Saves class fields to storage
		/// </summary>
		/// <param name="serializer">the serializer object</param>
		public override void Save(Serializer serializer)
		{
			base.Save(serializer);

			// Enums are written as names, so renaming an enum member breaks reading older saved
			// configurations.
			serializer.Write("penLetter",						m_penLetter.ToString());
			serializer.Write("penDirection",					m_penDirection.ToString());
            serializer.Write("inkSupplyType",                   m_inkSupplyType.ToString());
            serializer.Write("distanceFromSensor",				m_distanceFromSensor);
			serializer.Write("alignmentAdjustment",				m_alignmentAdjustment);
			serializer.Write("pixelsToDisable",					m_pixelsToDisable);
			serializer.Write("reverseDistanceFromSensor",		m_reverseDistanceFromSensor);
			serializer.Write("reverseAlignmentAdjustment",		m_reverseAlignmentAdjustment);
			serializer.Write("autoCal",							m_autoCal);
			serializer.Write("powerEnable",						m_powerEnable);
			serializer.Write("purgeEnable",						m_purgeEnable);
			serializer.Write("sparseSpitEnable",				m_sparseSpitEnable);
			serializer.Write("warmingPulseEnable",				m_warmingPulseEnable);
			serializer.Write("pixelCounterEnable",				m_pixelCounterEnable);
            serializer.Write("enableAutomaticPenVoltageReprogramming", m_enableAutomaticPenVoltageReprogramming);
            serializer.Write("driveVoltage",                    (double)m_driveVoltage);
			serializer.Write("tempA2DThreshold",				(double)m_tempA2DThreshold);
			serializer.Write("firePulseLength",					(double)m_firePulseLength);
			serializer.Write("warmingPulseLength",				(double)m_warmingPulseLength);
			serializer.Write("subFireInterval",					(double)m_subFireInterval);
			serializer.Write("printDirection",					m_printDirection);
			serializer.Write("powerUpDelay",					(double)m_powerUpDelay);
			serializer.Write("driveParametersType",				m_driveParametersType.ToString());
			serializer.Write("lockInkCartridgeTypeId",          m_lockInkCartridgeTypeId);
		}

		/// <summary>
		/// Build the dependencies of this object with respect to other Device objects
		/// </summary>
		/// <param name="systemConfiguration"></param>
		public override void BuildDependencies(SystemConfiguration systemConfiguration)
		{
			base.BuildDependencies(systemConfiguration);

			// Registers this pen with its parent print controller. If the parent is missing or is
			// not a PrintControllerConfig, the pen stays unattached without any error.
			Device parentDevice = systemConfiguration.Devices.Find(ParentId);

			if((parentDevice != null) && (parentDevice is PrintControllerConfig))
			{
				PrintControllerConfig printController = (PrintControllerConfig)parentDevice;

				// Nothing guards against adding twice, so calling this again adds a duplicate
				// entry.
				printController.PenConfigs.Add(this);
			}
		}
        
        /// <summary>
        /// Converts the penLetter to a pen stall ID (penA = 0, penB = 1 ...)
        /// </summary>
        /// <returns></returns>
        internal byte GetPenStallId()
        {
            // Pen letters other than A to D, including None, return 0xFF.
            byte penId = 0xFF;

            switch (m_penLetter)
            {
                case PenLetter.A:
                    penId = 0;
                    break;

                case PenLetter.B:
                    penId = 1;
                    break;

                case PenLetter.C:
                    penId = 2;
                    break;

                case PenLetter.D:
                    penId = 3;
                    break;
            }

            return penId;
        }
    }
}
