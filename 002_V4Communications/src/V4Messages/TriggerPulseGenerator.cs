/*
 * Fires one pulse output by its channel number, which is the whole one-byte body.
 */
using Tsg.IO;

namespace V4Communications.V4Messages
{
    /// <summary>
    /// TRIGGER_PULSE_GENERATOR (103) body: channel is 0-based.
    /// </summary>
    public class TriggerPulseGenerator : IBinaryReadWrite
    {
        /// <summary>
        /// Written as given; nothing here checks it against the number of channels.
        /// </summary>
        public byte outputChannelNum;

        #region IBinaryReadWrite Members
        public void Read(TsgBinaryReader reader)
        {
            outputChannelNum = reader.ReadByte();
        }

        public void Write(TsgBinaryWriter writer)
        {
            writer.Write(outputChannelNum);
        }
        #endregion
    }
}
