/*
 * Configures one numbered output: its enable flag, the event action that drives it, whether it
 * pulses, operator control, and a delay and pulse duration each measured in seconds or inches.
 * Save and Load store the enums as integers and the durations as doubles.
 * CalculatePulseOutputParameters turns the delay and pulse settings into pairs of duration and
 * multiplier. Seconds become whole hundredths with multiplier 0, and inches are split by
 * DistanceToMultiplierAndDuration.
 */
using System;
using TIPSSystem.Properties;
using Tsg.Utilities;

namespace TIPSSystem.Configuration
{
    public class OutputEventConfig : ISerializer
    {
        /// <summary>
        /// Values are fixed explicitly because Save stores the action as its integer, so existing
        /// saved numbers must keep their meaning.
        /// </summary>
        public enum OutputAction
        {
            NoAction = 0,
            Error = 1,
            SystemReady = 2,
            ActiveWhenCleaningStationPrint = 3,
            ActiveWhenCleaningStationPark = 4,
            InkWarning = 5,
            InkError = 6,
            WarningFromImager = 7,
            PageAvailablePulse = 8,
            ActiveonReadyToPrintTOFCleaningStationInPrint = 9,
            EndOfPage = 10,
            StartOfPage = 11,
            PageInProgress = 12,
            PageInProgressWithTrigger = 13
        }

        public enum PulseUnits
        {
            Seconds,
            Inches,
        }

        private int  m_outputNumber;
        private string  m_outputName;
        private bool m_enable;
        private bool m_pulse;
        private bool m_enableOperatorControl;
        private OutputAction m_action;
        private PulseUnits m_delayUnit;
        /// <summary>
        /// Whether this is seconds or inches depends on m_delayUnit.
        /// </summary>
        private double m_delayDuration; //seconds or inches
        private PulseUnits m_pulseUnit;
        private double m_pulseDuration; //seconds or inches
      
        public int OutputNumber
        {
            get { return m_outputNumber; }
        }

        public int OutputIndex
        {
            // Converts the 1-based output number to a 0-based index, so output 1 gives 0.
            get { return m_outputNumber - 1; }
        }

        public string OutputName
        {
            get { return m_outputName; }
        }

        public bool Enable
        {
            get { return m_enable; }
            set { m_enable = value; }
        }

        public OutputAction Action
        {
            get { return m_action; }
            set { m_action = value; }
        }

        public bool Pulse
        {
            get { return m_pulse; }
            set { m_pulse = value; }
        }

        public PulseUnits DelayUnit
        {
            get { return m_delayUnit; }
            set { m_delayUnit = value; }
        }

        public double DelayDuration
        {
            get { return m_delayDuration; }
            set { m_delayDuration = value; }
        }

        public PulseUnits PulseUnit
        {
            get { return m_pulseUnit; }
            set { m_pulseUnit = value; }
        }

        public double PulseDuration
        {
            get { return m_pulseDuration; }
            set { m_pulseDuration = value; }
        }

        public bool EnableOperatorControl
        {
            get { return m_enableOperatorControl; }
            set { m_enableOperatorControl = value; }
        }

        public OutputEventConfig()
        {
            Init();
        }

        /// <summary>
        /// The this() call runs Init first, then the number and name replace its defaults.
        /// </summary>
        public OutputEventConfig(int outputNumber, string outputName)
            : this()
        {
            m_outputNumber = outputNumber;
            m_outputName = outputName;
        }

        private void Init()
        {
            m_outputNumber = 0;
            m_outputName = "UndefinedOutput";
            m_enable = false;
            m_action = OutputAction.NoAction;
            m_pulse = false;
            m_enableOperatorControl = false;
            // Both durations default to 1.0 inch.
            m_delayUnit = PulseUnits.Inches;
            m_delayDuration = 1.0;
            m_pulseUnit = PulseUnits.Inches;
            m_pulseDuration = 1.0;
        }

        public void Save(Serializer serializer)
        {
            serializer.Write("outputNumber", m_outputNumber);
            serializer.Write("outputName", m_outputName);
            serializer.Write("enable", m_enable);
            serializer.Write("outputAction", (int)m_action);
            serializer.Write("enableOperatorControl", m_enableOperatorControl);
            serializer.Write("pulse", m_pulse);
            serializer.Write("delayUnit", (int)m_delayUnit);
            serializer.Write("delayDuration", m_delayDuration);
            serializer.Write("pulseUnit",  (int)m_pulseUnit);
            serializer.Write("pulseDuration", m_pulseDuration);
        }

        public void Load(Serializer serializer)
        {
            m_outputNumber = serializer.Read("outputNumber", 0);
            m_outputName = serializer.Read("outputName", "Undefined");
            // Enable, both units and both durations fall back to their current values when a key
            // is missing. Action, pulse and operator control fall back to fixed defaults.
            m_enable = serializer.Read("enable", m_enable);
            // The stored integer is cast without checking that it names an OutputAction member.
            m_action = (OutputAction)serializer.Read("outputAction", 0);
            m_enableOperatorControl = serializer.Read("enableOperatorControl", false);
            m_pulse = serializer.Read("pulse", false);        
            m_delayUnit = (PulseUnits)serializer.Read("delayUnit", (int)m_delayUnit);
            m_delayDuration = serializer.Read("delayDuration", m_delayDuration);
            m_pulseUnit = (PulseUnits)serializer.Read("pulseUnit", (int)m_pulseUnit);
            m_pulseDuration = serializer.Read("pulseDuration", m_pulseDuration);
        }

        public void CalculatePulseOutputParameters(out uint delayDuration, out Byte delayMultiplier, out uint pulseDuration, out Byte pulseMultiplier)
        {
            // All outputs start at zero, so a unit value outside the two cases leaves both
            // duration and multiplier at 0.
            delayDuration = 0 ;
            delayMultiplier = 0;
            pulseDuration = 0;
            pulseMultiplier = 0;

            switch (m_delayUnit)
            {
                case PulseUnits.Inches:
                    // Distances go through the shared splitting routine below; the multiplier is
                    // meaningful only in this case.
                    DistanceToMultiplierAndDuration(m_delayDuration, out delayMultiplier, out delayDuration);
                    break;
                case PulseUnits.Seconds:
                    delayMultiplier = 0;
                    // Rounded to whole hundredths, so 0.29 s gives 29 and 0.123 s gives 12.
                    delayDuration = (uint)Math.Round(m_delayDuration * 100);
                    break;
                default:
                    break;
            }

            switch (m_pulseUnit)
            {
                case PulseUnits.Inches:
                    DistanceToMultiplierAndDuration(m_pulseDuration, out pulseMultiplier, out pulseDuration);
                    break;
                case PulseUnits.Seconds:
                    pulseMultiplier = 0;
                    // Same rounding as the delay: 1.5 s gives 150 and multiplier 0.
                    pulseDuration = (uint)Math.Round(m_pulseDuration * 100);
                    break;
                default:
                    break;
            }
        }

        //distanceInInches -> multiplier & duration
        private void DistanceToMultiplierAndDuration(double distanceInInches, out byte multiplier, out uint duration)
        {
            // Splits 75 × inches so that duration × (multiplier + 1) is about that product, with
            // the casts dropping fractions. 1 inch: 75/1024 gives multiplier 0 and duration 75. 20
            // inches: 1500/1024 gives multiplier 1 and duration 750. 40 inches: 3000/1024 gives
            // multiplier 2 and duration 1000.
            multiplier = (byte)((75 * distanceInInches)/1024);
            duration = (uint)((distanceInInches * 75) / ((multiplier + 1)));
        }
    }
}
