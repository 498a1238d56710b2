/*
 * Asks the engine for a block of 32-bit words starting at startAddress. The reply,
 * ReadBulkDataReturn, carries the same address and length fields ahead of the words.
 */
using Tsg.IO;

namespace V4Communications.V4Messages
{
    /// <summary>
    /// READ_BULK_DATA (161) body: readLength is a count of 32-bit words.
    /// </summary>
    public class ReadBulkData : IBinaryReadWrite
    {
        public uint startAddress;
        /// <summary>
        /// Counts words, not bytes: a readLength of 4 covers 16 bytes.
        /// </summary>
        public uint readLength;
        public byte incrementAddress;

        #region IBinaryReadWrite Members
        public void Read(TsgBinaryReader reader)
        {
            startAddress = reader.ReadUInt32();
            readLength = reader.ReadUInt32();
            incrementAddress = reader.ReadByte();
        }

        public void Write(TsgBinaryWriter writer)
        {
            writer.Write(startAddress);
            writer.Write(readLength);
            writer.Write(incrementAddress);
        }
        #endregion
    }
}
