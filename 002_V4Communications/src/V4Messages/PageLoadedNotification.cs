/*
 * Decodes and encodes a 9-byte page-loaded report: the 32-bit encoder count, one byte of buffers
 * remaining, then the 32-bit page number, in that order both ways.
 */
using Tsg.IO;

namespace V4Communications.V4Messages
{
    /// <summary>
    /// PAGE_LOADED_NOTIFICATION_EVENT body.
    /// </summary>
    public class PageLoadedNotification : IBinaryReadWrite
    {
        public uint encoderCount;
        /// <summary>
        /// A single byte, so the remaining buffer count tops out at 255.
        /// </summary>
        public byte ucNumBuffersRemaining;
        public uint uliPageNumber;

        #region IBinaryReadWrite Members
        public void Read(TsgBinaryReader reader)
        {
            encoderCount = reader.ReadUInt32();
            ucNumBuffersRemaining = reader.ReadByte();
            uliPageNumber = reader.ReadUInt32();
        }

        public void Write(TsgBinaryWriter writer)
        {
            writer.Write(encoderCount);
            writer.Write(ucNumBuffersRemaining);
            writer.Write(uliPageNumber);
        }
        #endregion
    }
}
