/*
 * Sets one output channel to a value, with the channel number sent before the value.
 */
using Tsg.IO;

namespace V4Communications.V4Messages
{
    /// <summary>
    /// SET_OUTPUT_CHANNEL (33) body: channel is 0-based, value 0 or 1.
    /// </summary>
    public class SetOutputChannel : IBinaryReadWrite
    {
        public byte outputChannelNum;
        /// <summary>
        /// Written as given; nothing here limits it to 0 or 1.
        /// </summary>
        public byte outputValue;

        #region IBinaryReadWrite Members
        public void Read(TsgBinaryReader reader)
        {
            outputChannelNum = reader.ReadByte();
            outputValue = reader.ReadByte();
        }

        public void Write(TsgBinaryWriter writer)
        {
            writer.Write(outputChannelNum);
            writer.Write(outputValue);
        }
        #endregion
    }
}
