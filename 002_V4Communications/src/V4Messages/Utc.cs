/*
 * Sets the engine's clock from a 32-bit count of seconds, which is the whole body.
 */
using Tsg.IO;

namespace V4Communications.V4Messages
{
    /// <summary>
    /// SET_RTC (98) body: the clock in seconds.
    /// </summary>
    public class Utc : IBinaryReadWrite
    {
        /// <summary>
        /// Unsigned and 32 bits wide, so the largest value it can hold is 4294967295 seconds.
        /// </summary>
        public uint utcTime;

        #region IBinaryReadWrite Members
        public void Read(TsgBinaryReader reader)
        {
            utcTime = reader.ReadUInt32();
        }

        public void Write(TsgBinaryWriter writer)
        {
            writer.Write(utcTime);
        }
        #endregion
    }
}
