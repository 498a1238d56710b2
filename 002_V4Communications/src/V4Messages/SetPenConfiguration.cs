/*
 * Carries one pen's full configuration: warning and error thresholds, eight enable flags, timing
 * and calibration values, print mode and direction, column offset, power-up delay and a voltage
 * byte. Read and Write walk the fields in the same fixed order with no tags or lengths, so a
 * reader depends on position alone; adding, removing or moving a field in one method must be
 * matched in the other. Each 64-bit threshold is split into two UInt32 halves, with the high half
 * first.
 */
using Tsg.IO;

namespace V4Communications.V4Messages
{
    /// <summary>
    /// SET_PEN_CONFIGURATION (138) body for one pen. 64-bit thresholds travel as high and low
    /// halves.
    /// </summary>
    public class SetPenConfiguration : IBinaryReadWrite
    {
        public byte penId;
        /// <summary>
        /// The full threshold is ((ulong)warningThreshold_H &lt;&lt; 32) | warningThreshold_L; for
        /// 5000000000 that gives H = 1 and L = 705032704.
        /// </summary>
        public uint warningThreshold_H;
        public uint warningThreshold_L;
        /// <summary>
        /// Split the same way as the warning threshold, with the high half sent first.
        /// </summary>
        public uint errorThreshold_H;
        public uint errorThreshold_L;
        public bool autoReset;
        public bool autoCal;
        public bool powerEnable;
        public bool purgeEnable;
        public bool sparseSpitEnable;
        public bool pixelCountEnable;
        public bool trackInk;
        public bool warmingPulseEnable;
        public uint regulatorTrim;
        public uint temperatureA2DThreshold;
        public uint firePulseLength;
        public uint warmingPulseLength;
        public uint subFireInterval;
        public uint encoderSubTick;
        public uint sensorTriggerOffset;
        public byte printMode;
        public bool printDirection;
        public uint columnOffset;
        public uint powerUpDelay;
        public byte penVoltageReprogram;

        #region IBinaryReadWrite Members
        public void Read(TsgBinaryReader reader)
        {
            penId = reader.ReadByte();
            warningThreshold_H = reader.ReadUInt32();
            warningThreshold_L = reader.ReadUInt32();
            errorThreshold_H = reader.ReadUInt32();
            errorThreshold_L = reader.ReadUInt32();
            // Eight booleans follow in a row, from autoReset through warmingPulseEnable.
            autoReset = reader.ReadBoolean();
            autoCal = reader.ReadBoolean();
            powerEnable = reader.ReadBoolean();
            purgeEnable = reader.ReadBoolean();
            sparseSpitEnable = reader.ReadBoolean();
            pixelCountEnable = reader.ReadBoolean();
            trackInk = reader.ReadBoolean();
            warmingPulseEnable = reader.ReadBoolean();
            regulatorTrim = reader.ReadUInt32();
            temperatureA2DThreshold = reader.ReadUInt32();
            firePulseLength = reader.ReadUInt32();
            warmingPulseLength = reader.ReadUInt32();
            subFireInterval = reader.ReadUInt32();
            encoderSubTick = reader.ReadUInt32();
            sensorTriggerOffset = reader.ReadUInt32();
            // A single byte kept as sent; no mode values are defined here.
            printMode = reader.ReadByte();
            // A boolean on the wire, unlike printMode, which is a byte.
            printDirection = reader.ReadBoolean();
            columnOffset = reader.ReadUInt32();
            powerUpDelay = reader.ReadUInt32();
            penVoltageReprogram = reader.ReadByte();
        }

        /// <summary>
        /// Every field is written whether or not it was changed, so a caller must fill in all of
        /// them before sending.
        /// </summary>
        public void Write(TsgBinaryWriter writer)
        {
            writer.Write(penId);
            writer.Write(warningThreshold_H);
            writer.Write(warningThreshold_L);
            writer.Write(errorThreshold_H);
            writer.Write(errorThreshold_L);
            writer.Write(autoReset);
            writer.Write(autoCal);
            writer.Write(powerEnable);
            writer.Write(purgeEnable);
            writer.Write(sparseSpitEnable);
            writer.Write(pixelCountEnable);
            writer.Write(trackInk);
            writer.Write(warmingPulseEnable);
            writer.Write(regulatorTrim);
            writer.Write(temperatureA2DThreshold);
            writer.Write(firePulseLength);
            writer.Write(warmingPulseLength);
            writer.Write(subFireInterval);
            writer.Write(encoderSubTick);
            writer.Write(sensorTriggerOffset);
            writer.Write(printMode);
            writer.Write(printDirection);
            writer.Write(columnOffset);
            writer.Write(powerUpDelay);
            writer.Write(penVoltageReprogram);
        }
        #endregion
    }
}
