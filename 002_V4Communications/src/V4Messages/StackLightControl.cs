/*
 * Sets one stack light output to a requested state; both are single bytes, with the output first.
 */
using Tsg.IO;

namespace V4Communications.V4Messages
{
    /// <summary>
    /// STACK_LIGHT_CONTROL (147) body.
    /// </summary>
    public class StackLightControl : IBinaryReadWrite
    {
        public byte outputSelect;
        /// <summary>
        /// Sent as given; no state values are defined in this class.
        /// </summary>
        public byte requestedState;

        #region IBinaryReadWrite Members
        public void Read(TsgBinaryReader reader)
        {
            outputSelect = reader.ReadByte();
            requestedState = reader.ReadByte();
        }

        public void Write(TsgBinaryWriter writer)
        {
            writer.Write(outputSelect);
            writer.Write(requestedState);
        }
        #endregion
    }
}
