/*
 * Holds the whole imager set-up sent as one message and turns it into bytes and back. Read and
 * Write walk the same sequence: five top-level settings, then the encoder, sensor and I/O blocks,
 * each serialized by its own nested class, then three lists passed through the shared V4Messages
 * list helpers. The constructor fills the lists with 7 input and 2 output entries so a new object
 * can be edited and written at once. Read replaces those lists, so after reading their sizes come
 * from the data, not from the constants.
 */
using System.Collections.Generic;
using Tsg.IO;

namespace V4Communications.V4Messages
{
    /// <summary>
    /// IMAGER_CONFIGURATION_TIPS (143) body: system, encoder, sensor and I/O set-up, then the
    /// actions of the 7 inputs (indexed from 0) and the events and pulses of the 2 outputs.
    /// </summary>
    public class ImagerConfigurationTips : IBinaryReadWrite
    {
        /// <summary>
        /// Only sizes the default input list in the constructor; Read does not check incoming lists
        /// against it.
        /// </summary>
        private const int INPUT_COUNT = 7;
        private const int OUTPUT_COUNT = 2;
        /// <summary>
        /// Length of each default action array; Read takes the length from the data, so received
        /// arrays can be longer or shorter.
        /// </summary>
        private const int ACTIONS_PER_EDGE = 4;

        /// <summary>
        /// Encoder block, 9 bytes: a 16-bit DPI, three selector bytes, then a 32-bit free-run
        /// divider, read and written in that order.
        /// </summary>
        public class EncoderConfiguration : IBinaryReadWrite
        {
            public ushort encoderDPI;
            public byte encoder_A_InputSelect;
            public byte encoder_B_InputSelect;
            public byte modeSelect;
            public uint encoderFreeRunDivider;

            public void Read(TsgBinaryReader reader)
            {
                encoderDPI = reader.ReadUInt16();
                encoder_A_InputSelect = reader.ReadByte();
                encoder_B_InputSelect = reader.ReadByte();
                modeSelect = reader.ReadByte();
                encoderFreeRunDivider = reader.ReadUInt32();
            }

            public void Write(TsgBinaryWriter writer)
            {
                writer.Write(encoderDPI);
                writer.Write(encoder_A_InputSelect);
                writer.Write(encoder_B_InputSelect);
                writer.Write(modeSelect);
                writer.Write(encoderFreeRunDivider);
            }
        }

        /// <summary>
        /// Sensor block: two selector bytes, two flags and a 32-bit loop count, in the same order
        /// on both paths.
        /// </summary>
        public class SensorConfiguration : IBinaryReadWrite
        {
            public byte resolutionSelect;
            public byte sensorInputSelect;
            public bool inputInvert;
            public bool leadingEdgeSelect;
            public uint sensorFreeRunLoopCount;

            public void Read(TsgBinaryReader reader)
            {
                resolutionSelect = reader.ReadByte();
                sensorInputSelect = reader.ReadByte();
                inputInvert = reader.ReadBoolean();
                leadingEdgeSelect = reader.ReadBoolean();
                sensorFreeRunLoopCount = reader.ReadUInt32();
            }

            public void Write(TsgBinaryWriter writer)
            {
                writer.Write(resolutionSelect);
                writer.Write(sensorInputSelect);
                writer.Write(inputInvert);
                writer.Write(leadingEdgeSelect);
                writer.Write(sensorFreeRunLoopCount);
            }
        }

        /// <summary>
        /// I/O block of twelve fields: six debounce selectors, two relay flags, then four
        /// single-byte settings; Read and Write must keep this order.
        /// </summary>
        public class IOConfiguration : IBinaryReadWrite
        {
            public byte input_0_DebounceSelect;
            public byte input_1_DebounceSelect;
            public byte input_2_DebounceSelect;
            public byte input_3_DebounceSelect;
            public byte input_4_DebounceSelect;
            public byte input_5_DebounceSelect;
            public bool output_1_RelayEnable;
            public bool output_2_RelayEnable;
            public byte sparseSpitIncrement;
            public byte lockout;
            public byte hardwareDebugBits;
            public byte externalIO;

            public void Read(TsgBinaryReader reader)
            {
                input_0_DebounceSelect = reader.ReadByte();
                input_1_DebounceSelect = reader.ReadByte();
                input_2_DebounceSelect = reader.ReadByte();
                input_3_DebounceSelect = reader.ReadByte();
                input_4_DebounceSelect = reader.ReadByte();
                input_5_DebounceSelect = reader.ReadByte();
                output_1_RelayEnable = reader.ReadBoolean();
                output_2_RelayEnable = reader.ReadBoolean();
                sparseSpitIncrement = reader.ReadByte();
                lockout = reader.ReadByte();
                hardwareDebugBits = reader.ReadByte();
                externalIO = reader.ReadByte();
            }

            public void Write(TsgBinaryWriter writer)
            {
                writer.Write(input_0_DebounceSelect);
                writer.Write(input_1_DebounceSelect);
                writer.Write(input_2_DebounceSelect);
                writer.Write(input_3_DebounceSelect);
                writer.Write(input_4_DebounceSelect);
                writer.Write(input_5_DebounceSelect);
                writer.Write(output_1_RelayEnable);
                writer.Write(output_2_RelayEnable);
                writer.Write(sparseSpitIncrement);
                writer.Write(lockout);
                writer.Write(hardwareDebugBits);
                writer.Write(externalIO);
            }
        }

        /// <summary>
        /// The actions an input starts on its rising and on its falling edge (0 = none).
        /// </summary>
        public class InputEventConfiguration : IBinaryReadWrite
        {
            /// <summary>
            /// Defaults hold ACTIONS_PER_EDGE zero bytes, so an object that was never read writes
            /// no action for every slot on both edges.
            /// </summary>
            public byte[] low_high_action = new byte[ACTIONS_PER_EDGE];
            public byte[] high_low_action = new byte[ACTIONS_PER_EDGE];

            public void Read(TsgBinaryReader reader)
            {
                // Each array is preceded by its Int32 length, so the count of actions per edge
                // comes from the data; the rising-edge array always comes first.
                low_high_action = reader.ReadBytes(reader.ReadInt32());
                high_low_action = reader.ReadBytes(reader.ReadInt32());
            }

            public void Write(TsgBinaryWriter writer)
            {
                // Rising-edge actions go first, then falling-edge, the order Read takes them in.
                writer.Write(low_high_action, true);
                writer.Write(high_low_action, true);
            }
        }

        /// <summary>
        /// Two bytes per output: its event, then its pulse setting.
        /// </summary>
        public class OutputEventConfiguration : IBinaryReadWrite
        {
            public byte output_event;
            public byte pulse;

            public void Read(TsgBinaryReader reader)
            {
                output_event = reader.ReadByte();
                pulse = reader.ReadByte();
            }

            public void Write(TsgBinaryWriter writer)
            {
                writer.Write(output_event);
                writer.Write(pulse);
            }
        }

        /// <summary>
        /// Delay and pulse settings of one output, 13 bytes: mode byte, 32-bit duration and
        /// multiplier byte for the delay, the same three for the pulse, then the output assignment
        /// byte.
        /// </summary>
        public class PulseOutputConfiguration : IBinaryReadWrite
        {
            public byte ucDelayMode;
            public uint uliDelayDuration;
            public byte ucDelayMultiplier;
            public byte ucPulseMode;
            public uint uliPulseDuration;
            public byte ucPulseMultiplier;
            public byte ucOutputAssign;

            public void Read(TsgBinaryReader reader)
            {
                ucDelayMode = reader.ReadByte();
                uliDelayDuration = reader.ReadUInt32();
                ucDelayMultiplier = reader.ReadByte();
                ucPulseMode = reader.ReadByte();
                uliPulseDuration = reader.ReadUInt32();
                ucPulseMultiplier = reader.ReadByte();
                ucOutputAssign = reader.ReadByte();
            }

            public void Write(TsgBinaryWriter writer)
            {
                writer.Write(ucDelayMode);
                writer.Write(uliDelayDuration);
                writer.Write(ucDelayMultiplier);
                writer.Write(ucPulseMode);
                writer.Write(uliPulseDuration);
                writer.Write(ucPulseMultiplier);
                writer.Write(ucOutputAssign);
            }
        }

        public bool earlyPageTermination;
        public bool synchClockToHost;
        public byte systemType;
        public byte encoderResampleModeSelect;
        public byte encoderResampleMode;
        /// <summary>
        /// The nested blocks are created up front because Read fills them in place instead of
        /// replacing them; a null here would make both Read and Write throw.
        /// </summary>
        public EncoderConfiguration encoderConfig = new EncoderConfiguration();
        public SensorConfiguration sensorConfig = new SensorConfiguration();
        public IOConfiguration ioConfig = new IOConfiguration();
        /// <summary>
        /// Pre-filled by the constructor, but Read assigns new lists, so references taken before a
        /// Read point at the old ones.
        /// </summary>
        public List<InputEventConfiguration> inputEvtCfgs = new List<InputEventConfiguration>();
        public List<OutputEventConfiguration> outputEvtCfgs = new List<OutputEventConfiguration>();
        public List<PulseOutputConfiguration> outputPulseCfgs = new List<PulseOutputConfiguration>();

        /// <summary>
        /// Fills each list with empty entries so Write produces a complete body from defaults
        /// without any list set-up by the caller.
        /// </summary>
        public ImagerConfigurationTips()
        {
            for (int i = 0; i < INPUT_COUNT; i++)
            {
                inputEvtCfgs.Add(new InputEventConfiguration());
            }
            for (int i = 0; i < OUTPUT_COUNT; i++)
            {
                outputEvtCfgs.Add(new OutputEventConfiguration());
                outputPulseCfgs.Add(new PulseOutputConfiguration());
            }
        }

        #region IBinaryReadWrite Members
        /// <summary>
        /// Top-level flags and bytes come first, then the three nested blocks read in place, then
        /// the three lists, each with its count taken from the data.
        /// </summary>
        public void Read(TsgBinaryReader reader)
        {
            earlyPageTermination = reader.ReadBoolean();
            synchClockToHost = reader.ReadBoolean();
            systemType = reader.ReadByte();
            encoderResampleModeSelect = reader.ReadByte();
            encoderResampleMode = reader.ReadByte();
            encoderConfig.Read(reader);
            sensorConfig.Read(reader);
            ioConfig.Read(reader);
            // Assigning the returned list discards the constructor's default entries.
            inputEvtCfgs = V4Messages.ReadList<InputEventConfiguration>(reader);
            outputEvtCfgs = V4Messages.ReadList<OutputEventConfiguration>(reader);
            outputPulseCfgs = V4Messages.ReadList<PulseOutputConfiguration>(reader);
        }

        /// <summary>
        /// Mirrors Read step for step; a field added to one must be added at the same position in
        /// the other or every later field is misread.
        /// </summary>
        public void Write(TsgBinaryWriter writer)
        {
            writer.Write(earlyPageTermination);
            writer.Write(synchClockToHost);
            writer.Write(systemType);
            writer.Write(encoderResampleModeSelect);
            writer.Write(encoderResampleMode);
            encoderConfig.Write(writer);
            sensorConfig.Write(writer);
            ioConfig.Write(writer);
            V4Messages.WriteList(writer, inputEvtCfgs);
            V4Messages.WriteList(writer, outputEvtCfgs);
            V4Messages.WriteList(writer, outputPulseCfgs);
        }
        #endregion
    }
}
