/*
 * Asks the engine to stop printing; a single argument byte is the whole body.
 */
using Tsg.IO;

namespace V4Communications.V4Messages
{
    /// <summary>
    /// STOP_PRINTING (22) body.
    /// </summary>
    public class StopPrinting : IBinaryReadWrite
    {
        /// <summary>
        /// Sent as given; no argument values are named here.
        /// </summary>
        public byte stop_arg;

        #region IBinaryReadWrite Members
        public void Read(TsgBinaryReader reader)
        {
            stop_arg = reader.ReadByte();
        }

        public void Write(TsgBinaryWriter writer)
        {
            writer.Write(stop_arg);
        }
        #endregion
    }
}
