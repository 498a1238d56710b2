/*
 * Sends which input to act on and how its change is to be reported, as two single bytes, index
 * first.
 */
using Tsg.IO;

namespace V4Communications.V4Messages
{
    /// <summary>
    /// INPUT_CONTROL (67) body: changeDirection is an InputChangeNotificationType.
    /// </summary>
    public class InputControl : IBinaryReadWrite
    {
        public byte inputIndex;
        /// <summary>
        /// Held as a raw byte, so InputChangeNotificationType values must be cast when set or read.
        /// </summary>
        public byte changeDirection;

        #region IBinaryReadWrite Members
        public void Read(TsgBinaryReader reader)
        {
            inputIndex = reader.ReadByte();
            changeDirection = reader.ReadByte();
        }

        public void Write(TsgBinaryWriter writer)
        {
            writer.Write(inputIndex);
            writer.Write(changeDirection);
        }
        #endregion
    }
}
