/*
 * Decodes a block of 32-bit words from the engine, sized by the readLength field that comes before
 * them.
 */
using Tsg.IO;

namespace V4Communications.V4Messages
{
    /// <summary>
    /// READ_BULK_DATA_RETURN body: readLength 32-bit words read from startAddress.
    /// </summary>
    public class ReadBulkDataReturn : IBinaryReadWrite
    {
        public uint startAddress;
        public uint readLength;
        public uint[] data = new uint[0];

        #region IBinaryReadWrite Members
        public void Read(TsgBinaryReader reader)
        {
            startAddress = reader.ReadUInt32();
            readLength = reader.ReadUInt32();
            // The array is sized from the count on the wire, so a readLength of 3 makes the loop
            // read 12 bytes of words.
            data = new uint[readLength];
            for (int i = 0; i < data.Length; i++)
            {
                data[i] = reader.ReadUInt32();
            }
        }

        public void Write(TsgBinaryWriter writer)
        {
            writer.Write(startAddress);
            writer.Write(readLength);
            // Writes data as it stands; readLength must be set to data.Length first, or a reader
            // will take the wrong number of words.
            foreach (uint word in data)
            {
                writer.Write(word);
            }
        }
        #endregion
    }
}
