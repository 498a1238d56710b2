/*
 * Asks the engine for one FPGA register, named by its 32-bit address, which is the whole body.
 */
using Tsg.IO;

namespace V4Communications.V4Messages
{
    /// <summary>
    /// READ_FPGA_REGISTER (17) body.
    /// </summary>
    public class ReadFpgaRegister : IBinaryReadWrite
    {
        public uint fpgaAddress;

        #region IBinaryReadWrite Members
        public void Read(TsgBinaryReader reader)
        {
            fpgaAddress = reader.ReadUInt32();
        }

        public void Write(TsgBinaryWriter writer)
        {
            writer.Write(fpgaAddress);
        }
        #endregion
    }
}
