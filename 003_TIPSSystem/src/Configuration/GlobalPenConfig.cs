/*
 * Holds pen voltage, pulse, warming, purge and spit settings together with an owned InkTracking
 * object, and persists them as one flat group of keys. Save and Load call into InkTracking partway
 * through the pen keys, so InkTracking's keys share the same section and must not reuse a pen key
 * name.
 */
using Tsg.Utilities;

using TIPSSystem.Hardware;

namespace TIPSSystem.Configuration
{
	public class GlobalPenConfig : ISerializer
	{
        private bool	m_powerUpDelay;
		private int		m_pixelsToPurgePerNozzle;	
		private int		m_sparseSpitIncrement;
		private InkTracking m_inkTracking;
		private float	m_driveVoltage;				// volts
		private float	m_firePulseLength;			// micro seconds
		private uint	m_tempA2DThreshold;			// deg C
		private uint	m_warmingPulseLength;		// micro seconds
				
        public bool PowerUpDelay
        {
            get { return m_powerUpDelay; }
            set { m_powerUpDelay = value; }
        }

		public int PixelsToPurgePerNozzle
		{
			get
			{
				return m_pixelsToPurgePerNozzle; 
			}
			set
			{
				m_pixelsToPurgePerNozzle = value;
			}
		}

		public int SparseSpitIncrement
		{
			get
			{
				return m_sparseSpitIncrement; 
			}
			set
			{
				m_sparseSpitIncrement = value;
			}
		}

		/// <summary>
		/// Read-only: the InkTracking created in the constructor lives as long as this object, and
		/// Load fills it in place.
		/// </summary>
		public InkTracking InkTracking
		{
			get 
			{ 
				return m_inkTracking;
			}
		}

		public GlobalPenConfig()
        {
            m_powerUpDelay = false;
			m_pixelsToPurgePerNozzle = 50;
			m_sparseSpitIncrement = 16;
			m_inkTracking = new InkTracking();
			// Reads OemSettings.Current during construction, so OEM settings must be available
			// before any GlobalPenConfig is created. Load uses the same value as its fallback.
			m_driveVoltage = OemSettings.Current.DefaultDriveVoltage;
			m_firePulseLength = 1.9F;
			m_tempA2DThreshold = 35;
			m_warmingPulseLength = 750;
        }

		/// <summary>
		/// Save
		/// </summary>
		public void Save(Serializer serializer)
		{
			serializer.Write("penPowerUpDelay", m_powerUpDelay);
			serializer.Write("penPixelsToPurgePerNozzle", m_pixelsToPurgePerNozzle);
			serializer.Write("penSparseSpitIncrement", m_sparseSpitIncrement);
			// InkTracking writes its own keys into this same serializer section.
			m_inkTracking.Save(serializer);
			serializer.Write("penDriveVoltage", (double)m_driveVoltage);
			serializer.Write("penFirePulseLength", (double)m_firePulseLength);
			// Floats and uints are written as doubles; Load narrows them back with a cast or a
			// typed default.
			serializer.Write("penTempA2DThreshold", (double)m_tempA2DThreshold);
			serializer.Write("penWarmingPulseLength", (double)m_warmingPulseLength);
		}

		/// <summary>
		/// Load
		/// </summary>
		public void Load(Serializer serializer)
		{
            m_powerUpDelay = serializer.Read("penPowerUpDelay", false);
			// A missing key gives 0 here, not the constructor's 50.
			m_pixelsToPurgePerNozzle = serializer.Read("penPixelsToPurgePerNozzle", 0);
			m_sparseSpitIncrement = serializer.Read("penSparseSpitIncrement", 16);
			m_inkTracking.Load(serializer);
			m_driveVoltage = (float)serializer.Read("penDriveVoltage", (double)OemSettings.Current.DefaultDriveVoltage);
			m_firePulseLength = (float)serializer.Read("penFirePulseLength", 1.9);
			m_tempA2DThreshold = serializer.Read("penTempA2DThreshold", (uint)35);
			m_warmingPulseLength = serializer.Read("penWarmingPulseLength", (uint)750);
		}
	}
}
