/*
 * Holds the ink-level tracking settings and turns them into pixel-count thresholds. GetTotalPixels
 * divides a volume by the pixel size. The warning and error methods pick the volume for each
 * supply type and return UInt64.MaxValue when a threshold is set to -1 or does not apply. The
 * constructor and Load use the same defaults, so a missing key and a new object agree.
 */
namespace TIPSSystem.Configuration
{
	using System;
	
	using Tsg.Utilities;
	
	/// <summary>
	/// InkLevel config class
	/// </summary>
	public class InkTracking : ISerializer
	{
		//--------------------------------------
		// config variables
		private bool	m_enable;
		private bool	m_autoReset;
		private int		m_cartridgePenVolume;
		private int		m_pixelSize;
		private int		m_cartridgeLowWarning;
		private int		m_cartridgeEmptyWarning;
		private int		m_bulkCartridgeWarning;

		#region Properties
		/// <summary>
		/// Gets/Sets Enable
		/// </summary>
		public bool Enable
		{
			get
			{
				return m_enable;
			}
			set
			{
				m_enable = value;
			}
		}

		/// <summary>
		/// Gets/Sets AutoReset
		/// </summary>
		public bool AutoReset
		{
			get
			{
				return m_autoReset;
			}
			set
			{
				m_autoReset = value;
			}
		}

		/// <summary>
		/// Gets/Sets CartridgePenVolume
		/// </summary>
		public int CartridgePenVolume
		{
			get
			{
				return m_cartridgePenVolume;
			}
			set
			{
				m_cartridgePenVolume = value;
			}
		}
		
		/// <summary>
		/// Gets/Sets PixelSize
		/// </summary>
		public int PixelSize
		{
			get
			{
				return m_pixelSize;
			}
			set
			{
				m_pixelSize = value;
			}
		}

		/// <summary>
		/// Gets/Sets CartridgeLowWarning
		/// </summary>
		public int CartridgeLowWarning
		{
			get
			{
				return m_cartridgeLowWarning;
			}
			set
			{
				m_cartridgeLowWarning = value;
			}
		}

		/// <summary>
		/// Gets/Sets CartridgeEmptyWarning
		/// </summary>
		public int CartridgeEmptyWarning
		{
			get
			{
				return m_cartridgeEmptyWarning;
			}
			set
			{
				m_cartridgeEmptyWarning = value;
			}
		}

		/// <summary>
		/// Gets/Sets BulkCartridgeWarning
		/// </summary>
		public int BulkCartridgeWarning
		{
			get
			{
				return m_bulkCartridgeWarning;
			}
			set
			{
				m_bulkCartridgeWarning = value;
			}
		}

        public bool MonitorInkOnBulkEmpty { get; set; }
        public bool MonitorInkOnCartridgeEmpty { get; set; }

        #endregion

		/// <summary>
		/// InkLevel constructor
		/// </summary>
		public InkTracking()
		{
			//--------------------------------------
			// initialize
			m_enable = false;
			m_autoReset = false;
			m_cartridgePenVolume = 42;
			m_pixelSize = 28;
			m_cartridgeLowWarning = 3;
			m_cartridgeEmptyWarning = 0;
			m_bulkCartridgeWarning = 400;
            MonitorInkOnBulkEmpty = false;
            MonitorInkOnCartridgeEmpty = false;
        }

		/// <summary>
		/// GetTotalPixels
		/// </summary>
		private ulong GetTotalPixels(int volumeInmL)
		{
			// Computes volume × 1e9 / pixelSize; for example, 39 and 28 give about 1,392,857,142
			// pixels. A pixel size of 0 gives an infinite quotient and a negative volume gives a
			// negative one, and in both cases the ulong cast is unspecified.
			double volume = volumeInmL / 1000.0;
			double size = m_pixelSize / 1000000000000.0;

			return ((ulong)(volume / size));
		}

		/// <summary>
		/// GetWarningThresholdInPixels
		/// </summary>
		public ulong GetWarningThresholdInPixels(InkSupplyType inkSupplyType)
		{
			// Stays at UInt64.MaxValue when the setting is -1 or the supply type has no case
			// below.
			ulong warnThreshInPixels = System.UInt64.MaxValue;

			switch (inkSupplyType)
			{
				case InkSupplyType.Cartridge:
					if (m_cartridgeLowWarning != -1)
					{
						// The threshold is the pixel count for the pen volume minus the
						// low-warning amount. With the defaults, 42 − 3 = 39, which gives about
						// 1.39e9 pixels.
						warnThreshInPixels = GetTotalPixels(m_cartridgePenVolume - m_cartridgeLowWarning);
					}
					break;

				case InkSupplyType.Bulk:
					if (m_bulkCartridgeWarning != -1)
					{
						// For bulk supply the warning value is converted directly, not as a
						// difference: 400 at pixel size 28 gives about 14,285,714,285 pixels.
						warnThreshInPixels = GetTotalPixels(m_bulkCartridgeWarning);
					}
					break;
			}
			return(warnThreshInPixels);
		}

		/// <summary>
		/// GetErrorThresholdInPixels
		/// </summary>
		public ulong GetErrorThresholdInPixels(InkSupplyType inkSupplyType)
		{
			ulong errThreshInPixels = System.UInt64.MaxValue;

			switch (inkSupplyType)
			{
				case InkSupplyType.Cartridge:
					if (m_cartridgeEmptyWarning != -1)
					{
						// With the defaults 42 − 0, the error threshold covers the full pen
						// volume: 42e9 / 28 = 1.5e9 pixels.
						errThreshInPixels = GetTotalPixels(m_cartridgePenVolume - m_cartridgeEmptyWarning);
					}
					break;

				case InkSupplyType.Bulk:
					// Bulk supply has no error threshold, so the result stays UInt64.MaxValue.
					break;
			}
			return(errThreshInPixels);
		}

		/// <summary>
		/// Save config to Isx file
		/// </summary>
		/// <param name="serializer"></param>
		public void Save(Serializer serializer)
		{
			serializer.Write("enableInkTracking", m_enable);
			serializer.Write("autoResetInkLevel", m_autoReset);
			serializer.Write("cartridgePenVolume", m_cartridgePenVolume);
			serializer.Write("pixelSize", m_pixelSize);
			serializer.Write("cartridgeLowWarning", m_cartridgeLowWarning);
			serializer.Write("cartridgeEmptyWarning", m_cartridgeEmptyWarning);
			serializer.Write("bulkCartridgeWarning", m_bulkCartridgeWarning);
            serializer.Write("MonitorInkOnBulkEmpty", MonitorInkOnBulkEmpty);
            serializer.Write("MonitorInkOnCartridgeEmpty", MonitorInkOnCartridgeEmpty);
		}

		/// <summary>
		/// Load config from Isx file
		/// </summary>
		/// <param name="serializer"></param>
		public void Load(Serializer serializer)
		{
			// Every fallback below equals the constructor's value, so a missing key leaves a field
			// as a new object would have it.
			m_enable = serializer.Read("enableInkTracking", false);		// default to not enabled
			m_autoReset = serializer.Read("autoResetInkLevel", false);	// default to not auto reset
			m_cartridgePenVolume = serializer.Read("cartridgePenVolume", 42);
			m_pixelSize = serializer.Read("pixelSize", 28);
			m_cartridgeLowWarning = serializer.Read("cartridgeLowWarning", 3);
			m_cartridgeEmptyWarning = serializer.Read("cartridgeEmptyWarning", 0);
			m_bulkCartridgeWarning = serializer.Read("bulkCartridgeWarning", 400);
            MonitorInkOnBulkEmpty = serializer.Read("MonitorInkOnBulkEmpty", false);
            MonitorInkOnCartridgeEmpty = serializer.Read("MonitorInkOnCartridgeEmpty", false);
		}
	}
}
