/*
 * Holds the settings for one sensor input: which input triggers, edge and polarity, resolution and
 * fixed repeat length. The constructor sets defaults, and Load uses the same values as fallbacks
 * for any key missing from the file. FreeRunLoopCount derives a count from the repeat length and
 * resolution whenever it is read. Save and Load are separate passes over the same key names and
 * must be kept in step when a setting is added.
 */
using Tsg.Utilities;

namespace TIPSSystem.Configuration
{
    public class SensorConfig : ISerializer
    {
        /// <summary>
        /// The numbers are explicit, and no member has the value 6. InputSelect is stored by name
        /// and parsed back by name, so renaming a member breaks older files.
        /// </summary>
        public enum SensorInput
        { Input0=0, Input1, Input2, Input3, Input4, DaisyChain=5, FixedRepeat=7 }

        SensorInput m_inputSelect;
        bool m_trackPageSize;
        InputDebounce m_input2Debounce;
        bool m_triggerOnTrailingEdge;
        bool m_darkON;
        int m_resolutionSelect;
        double m_fixedRepeatLength;

        public SensorInput InputSelect
        {
            get { return m_inputSelect; }
            set { m_inputSelect = value; }
        }
        
        public bool TrackPageSize
        {
            get { return m_trackPageSize; }
            set {m_trackPageSize = value;}
        }

        public InputDebounce Input2Debounce
        {
            get { return m_input2Debounce; }
            set { m_input2Debounce = value; }
        }

        public bool TriggerOnTrailingEdge
        {
            get { return m_triggerOnTrailingEdge; }
            set { m_triggerOnTrailingEdge = value; }
        }

        public bool DarkON
        {
            get { return m_darkON; }
            set { m_darkON = value; }
        }

        public int ResolutionSelect
        {
            get { return m_resolutionSelect; }
            set { m_resolutionSelect = value; }
        }

        public double FixedRepeatLength
        {
            get { return m_fixedRepeatLength; }
            set { m_fixedRepeatLength = value; }
        }

        public uint FreeRunLoopCount
        {
            get
            {
                // Divides 600 by (1 + ResolutionSelect), multiplies by the repeat length, halves
                // the result and truncates to uint. For example, a length of 10 with
                // ResolutionSelect 0 gives 10 * 600 / 2 = 3000. With ResolutionSelect 1 it gives
                // 10 * 300 / 2 = 1500.
                return (uint)(FixedRepeatLength * (600.0 / ((1 + ResolutionSelect))) / 2);
            }
        }

        public bool EnableAutoGenerateIOEvent { get; set; }

        public SensorConfig()
        {
            m_inputSelect = SensorInput.Input2;
            m_trackPageSize = false;
            m_input2Debounce = InputDebounce.µs_16;
            m_triggerOnTrailingEdge = false;
            m_darkON = false;
            m_resolutionSelect = 0;
            m_fixedRepeatLength = 0.0;
            EnableAutoGenerateIOEvent = false;
        }

        #region ISerializer Members

        public void Save(Serializer serializer)
        {
            // The enum is written as its name, and Load parses it back using typeof(SensorInput).
            serializer.Write("sensorInputSelect", m_inputSelect.ToString());
            serializer.Write("sensorResolutionSelect", m_resolutionSelect);
            serializer.Write("sensorFixedRepeatLength", m_fixedRepeatLength);
            serializer.Write("sensorTrackPageSize", m_trackPageSize);
            serializer.Write("sensorTriggerOnTrailingEdge", m_triggerOnTrailingEdge);
            serializer.Write("sensorDarkOn", m_darkON);
            serializer.Write("enableAutoGenerateIOEvent", EnableAutoGenerateIOEvent);
        }

        public void Load(Serializer serializer)
        {
            // A missing key yields Input2, which matches the constructor default.
            m_inputSelect = (SensorInput)serializer.Read("sensorInputSelect", SensorInput.Input2, typeof(SensorInput));
            m_resolutionSelect = serializer.Read("sensorResolutionSelect", 0);
            m_fixedRepeatLength = serializer.Read("sensorFixedRepeatLength", 0.0);
            m_trackPageSize = serializer.Read("sensorTrackPageSize", false);
            // Read as a plain integer under its own key and cast to InputDebounce, with 16 µs as
            // the fallback.
            m_input2Debounce = (InputDebounce)serializer.Read("input2DebounceSelect", (int)InputDebounce.µs_16);
            m_triggerOnTrailingEdge = serializer.Read("sensorTriggerOnTrailingEdge", false);
            m_darkON = serializer.Read("sensorDarkOn", false);
            EnableAutoGenerateIOEvent = serializer.Read("enableAutoGenerateIOEvent", false);
        }

        #endregion
    }
}
