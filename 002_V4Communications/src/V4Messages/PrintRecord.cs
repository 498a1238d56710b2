/*
 * Holds one block of raster record bytes for a given buffer and page, with the byte count sent
 * just ahead of the bytes.
 */
using Tsg.IO;

namespace V4Communications.V4Messages
{
    /// <summary>
    /// PRINT_RECORD (85) and INITIALIZE_STATIC_RECORD_DATA (133) body: uliByteCount record bytes
    /// for a raster buffer and page.
    /// </summary>
    public class PrintRecord : IBinaryReadWrite
    {
        public byte ucBufferNum;
        public uint uliPageNumber;
        public byte ucGeneratePulse_1;
        public byte ucGeneratePulse_2;
        /// <summary>
        /// Must equal recordBytes.Length before writing: Write sends the count and the array
        /// separately, and a reader takes exactly this many bytes after it.
        /// </summary>
        public uint uliByteCount;
        public byte[] recordBytes;

        #region IBinaryReadWrite Members
        public void Read(TsgBinaryReader reader)
        {
            ucBufferNum = reader.ReadByte();
            uliPageNumber = reader.ReadUInt32();
            ucGeneratePulse_1 = reader.ReadByte();
            ucGeneratePulse_2 = reader.ReadByte();
            uliByteCount = reader.ReadUInt32();
            recordBytes = reader.ReadBytes((int)uliByteCount);
        }

        public void Write(TsgBinaryWriter writer)
        {
            writer.Write(ucBufferNum);
            writer.Write(uliPageNumber);
            writer.Write(ucGeneratePulse_1);
            writer.Write(ucGeneratePulse_2);
            writer.Write(uliByteCount);
            // The reader expects only the bytes here, sized by the uliByteCount written just
            // above.
            writer.Write(recordBytes);
        }
        #endregion
    }
}
