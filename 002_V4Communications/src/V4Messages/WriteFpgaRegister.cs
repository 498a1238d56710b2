/*
 * Reads and writes the WRITE_FPGA_REGISTER body as two unsigned 32-bit values, address first and
 * then data.
 */
using Tsg.IO;

namespace V4Communications.V4Messages
{
    /// <summary>
    /// WRITE_FPGA_REGISTER (16) body.
    /// </summary>
    public class WriteFpgaRegister : IBinaryReadWrite
    {
        public uint fpgaAddress;
        public uint fpgaData;

        #region IBinaryReadWrite Members
        public void Read(TsgBinaryReader reader)
        {
            // Read keeps the same order as Write, so each one reads back the bytes that the other
            // writes.
            fpgaAddress = reader.ReadUInt32();
            fpgaData = reader.ReadUInt32();
        }

        public void Write(TsgBinaryWriter writer)
        {
            writer.Write(fpgaAddress);
            writer.Write(fpgaData);
        }
        #endregion
    }
}
