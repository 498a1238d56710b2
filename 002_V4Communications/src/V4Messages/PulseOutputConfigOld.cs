/*
 * Configures one pulse output channel: a delay and a pulse, each given as a mode byte, a 32-bit
 * duration and a multiplier byte, then the output the channel is assigned to. The body is six
 * single bytes and two UInt32 values, with no length prefix.
 */
using Tsg.IO;

namespace V4Communications.V4Messages
{
    /// <summary>
    /// PULSE_OUTPUT_CONFIG (66) body.
    /// </summary>
    public class PulseOutputConfigOld : IBinaryReadWrite
    {
        public byte ucChannelNumber;
        public byte ucDelayMode;
        public uint uliDelayDuration;
        public byte ucDelayMultiplier;
        public byte ucPulseMode;
        public uint uliPulseDuration;
        public byte ucPulseMultiplier;
        public byte ucOutputAssign;

        #region IBinaryReadWrite Members
        /// <summary>
        /// Field order here is the wire order; Write mirrors it, so a field moved here must be
        /// moved there too.
        /// </summary>
        public void Read(TsgBinaryReader reader)
        {
            ucChannelNumber = reader.ReadByte();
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
            writer.Write(ucChannelNumber);
            writer.Write(ucDelayMode);
            writer.Write(uliDelayDuration);
            writer.Write(ucDelayMultiplier);
            writer.Write(ucPulseMode);
            writer.Write(uliPulseDuration);
            writer.Write(ucPulseMultiplier);
            writer.Write(ucOutputAssign);
        }
        #endregion
    }
}
