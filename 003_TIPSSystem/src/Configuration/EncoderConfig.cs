/*
 * Holds the encoder settings: resolution, channel mode, A and B input selection, sensor spacing,
 * free-run divider, input reversal and optional resampling. The constructor and Load use the same
 * defaults, so a partial stored section gives the same values as a new object. Save writes enum
 * values by name and the unsigned divider as a double. GetFreeRunRate and SetFreeRunRate convert
 * between the stored divider and a rate in hertz using the current Dpi, so Dpi must be set before
 * calling either of them.
 */
using Tsg.Utilities;

namespace TIPSSystem.Configuration
{
    public class EncoderConfig : ISerializer
    {
        #region Enums
        public enum Mode
        {
			OneChannel,
			TwoChannel,
			SensorSensor,
			AutoEncoder,
			DaisyChain
		};

		public enum AInput
		{
			Input0,
			Input1,
			Input2,
			Input3,
			Input4,
			DaisyChain,
			/// <summary>
			/// DaisyChain takes 5 by implicit numbering and FreeRun is pinned to 7, so 6 has no
			/// name. The numbers matter only where the enum is cast, because Save stores names.
			/// </summary>
			FreeRun = 7
		};

		public enum BInput
		{
			Input0,
			Input1,
			Input2,
			Input3,
			Input4
		};
        #endregion

        //--------------------------------------
        // core parameters
        private int m_dpi;
		private Mode m_modeSelect;
		private AInput m_AInputSelect;
		private BInput m_BInputSelect;

        //--------------------------------------
        // software features
        private double m_distanceBetweenSensors;				// In Inches
        /// <summary>
        /// Combined with Dpi, this sets the free-run rate; see GetFreeRunRate for the arithmetic.
        /// </summary>
        private uint m_freeRunDivider;
        private bool m_iputsReversed;
		private bool m_resample;
		private int m_resampleDpi;

        #region Properties
        //----------------------------------------------------
        // DPI
        //----------------------------------------------------
        public int Dpi
        {
            get
            {
                return m_dpi;
            }
            set
            {
                m_dpi = value;
            }
        }

        //----------------------------------------------------
        // ModeSelect
        //----------------------------------------------------
        public Mode ModeSelect
        {
            get
            {
                return m_modeSelect;
            }
            set
            {
                m_modeSelect = value;
            }
        }

        //----------------------------------------------------
        // AInputSelect
        //----------------------------------------------------
        public AInput AInputSelect
        {
            get
            {
                return m_AInputSelect;
            }
            set
            {
                m_AInputSelect = value;
            }
        }

        //----------------------------------------------------
        // BinputSelect
        //----------------------------------------------------
        public BInput BInputSelect
        {
            get
            {
                return m_BInputSelect;
            }
            set
            {
                m_BInputSelect = value;
            }
        }

        //----------------------------------------------------
        // DistanceBetweenSensors
        //----------------------------------------------------
        public double DistanceBetweenSensors
        {
            get
            {
                return m_distanceBetweenSensors;
            }
            set
            {
                m_distanceBetweenSensors = value;
            }
        }

        //----------------------------------------------------
        // FreeRunDivider
        //----------------------------------------------------
        public uint FreeRunDivider
        {
            get
            {
                return m_freeRunDivider;
            }
            set
            {
                m_freeRunDivider = value;
            }
        }

        //----------------------------------------------------
        // Enable Inputs Reversed
        //----------------------------------------------------
        public bool EnableIputsReversed
        {
            get
            {
                return m_iputsReversed;
            }
            set
            {
                m_iputsReversed = value;
            }
        }

        //----------------------------------------------------
        // Enable Resample
        //----------------------------------------------------
        public bool EnableResample
        {
            get
            {
                return m_resample;
            }
            set
            {
                m_resample = value;
            }
        }

        //----------------------------------------------------
        // Resample - DPI
        //----------------------------------------------------
        public int ResampleDpi
        {
            get
            {
                return m_resampleDpi;
            }
            set
            {
                m_resampleDpi = value;
            }
        }
        #endregion

        //----------------------------------------------------
        // Constructor
        //----------------------------------------------------
        public EncoderConfig()
        {
            // These defaults match the fallbacks in Load, so a new object and an empty stored
            // section agree.
            m_modeSelect = Mode.OneChannel;
            m_dpi = 300;
            m_AInputSelect = AInput.Input0;
            m_BInputSelect = BInput.Input1;
            m_distanceBetweenSensors = 0.0;
            m_freeRunDivider = 133;
            m_iputsReversed = false;
			m_resample = false;
			m_resampleDpi = 300;
        }

        //----------------------------------------------------
        // Save
        //----------------------------------------------------
        public void Save(Serializer serializer)
        {
            serializer.Write("encoderDpi", m_dpi);
			// Enums are saved by name, so renaming a member changes the stored text.
			serializer.Write("encoderModeSelect", m_modeSelect.ToString());
			serializer.Write("encoderAInputSelect", m_AInputSelect.ToString());
			serializer.Write("encoderBInputSelect", m_BInputSelect.ToString());
            serializer.Write("encoderDistanceBetweenSensors", m_distanceBetweenSensors);
            // The uint divider is written as a double and read back in Load through the Read
            // overload with a uint default.
            serializer.Write("encoderFreeRunDivider", (double)m_freeRunDivider);
            serializer.Write("encoderIputsReversed", m_iputsReversed);
			serializer.Write("encoderResample", m_resample);
			serializer.Write("encoderResampleDpi", m_resampleDpi);
        }

        //----------------------------------------------------
        // Load
        //----------------------------------------------------
        public void Load(Serializer serializer)
        {
            m_dpi = serializer.Read("encoderDpi", 300);
			m_modeSelect = (Mode)serializer.Read("encoderModeSelect", Mode.OneChannel, typeof(Mode));
			m_AInputSelect = (AInput)serializer.Read("encoderAInputSelect", AInput.Input0, typeof(AInput));
			m_BInputSelect = (BInput)serializer.Read("encoderBInputSelect", BInput.Input1, typeof(BInput));
            m_distanceBetweenSensors = serializer.Read("encoderDistanceBetweenSensors", 0.0);
            m_freeRunDivider = serializer.Read("encoderFreeRunDivider", (uint)133);
            m_iputsReversed = serializer.Read("encoderIputsReversed", false);
			m_resample = serializer.Read("encoderResample", false);
			m_resampleDpi = serializer.Read("encoderResampleDpi", 300);
        }

        //----------------------------------------------------
        // GetFreeRunRate
        //----------------------------------------------------
        public double GetFreeRunRate()
        {
            // Worked with the defaults: 133 × 300 × 0.0000005 = 0.01995 s per pulse, which is
            // about 50.125 Hz.
            double time = (double)m_freeRunDivider * (double)m_dpi * 0.0000005;		// DpmSubClock = 0.5uSec
            time = 1.0 / time;													// HZ
			// Truncates to two decimals instead of rounding: 50.1253 becomes 5012 and then 50.12.
			// A Dpi or divider of 0 makes time infinite, and the int cast of infinity gives an
			// unspecified value.
			int n = (int)(time * 100);
			time = (double)n / 100.0;
            return time;
        }

        //----------------------------------------------------
        // SetFreeRunRate
        //----------------------------------------------------
        public void SetFreeRunRate(double freeRunRate)
        {
            double pulse;
            pulse = 1.0 / freeRunRate;
            // Inverse of GetFreeRunRate, truncated to a whole divider. For example, 50.12 Hz gives
            // 0.0199521 s, then 39904.2 ticks, then 133.01 at 300 dpi, which is stored as 133. A
            // rate of 0 or a Dpi of 0 gives an infinite quotient, and its uint cast is
            // unspecified.
            m_freeRunDivider = (uint)((pulse / 0.0000005) / m_dpi);
        }
    }
}
