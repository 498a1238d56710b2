/*
 * Reports that one raster buffer on the engine is free: which buffer, how many FPGA buffers
 * remain, the page number, four per-pen ink counts, an encoder count and whether that page
 * printed. Read and Write use one fixed order with no length prefixes.
 */
using Tsg.IO;

namespace V4Communications.V4Messages
{
    /// <summary>
    /// READY_FOR_DATA_MSG body: a raster buffer is free, and whether the page in it was printed.
    /// </summary>
    public class RasterBufferReadyForData : IBinaryReadWrite
    {
        public byte ucBufferNum;
        public byte ucNumFPGABuffsRemaining;
        public uint uliPageNumber;
        /// <summary>
        /// The four pen counts are read in the order 8000, A000, C000, E000; swapping two lines
        /// assigns each count to the wrong pen.
        /// </summary>
        public uint pen8000Ink;
        public uint penA000Ink;
        public uint penC000Ink;
        public uint penE000Ink;
        public uint encoderCount;
        public bool pagePrinted;

        #region IBinaryReadWrite Members
        public void Read(TsgBinaryReader reader)
        {
            ucBufferNum = reader.ReadByte();
            ucNumFPGABuffsRemaining = reader.ReadByte();
            uliPageNumber = reader.ReadUInt32();
            pen8000Ink = reader.ReadUInt32();
            penA000Ink = reader.ReadUInt32();
            penC000Ink = reader.ReadUInt32();
            penE000Ink = reader.ReadUInt32();
            encoderCount = reader.ReadUInt32();
            // Last field of the body; false means the buffer came free without its page being
            // printed.
            pagePrinted = reader.ReadBoolean();
        }

        public void Write(TsgBinaryWriter writer)
        {
            writer.Write(ucBufferNum);
            writer.Write(ucNumFPGABuffsRemaining);
            writer.Write(uliPageNumber);
            writer.Write(pen8000Ink);
            writer.Write(penA000Ink);
            writer.Write(penC000Ink);
            writer.Write(penE000Ink);
            writer.Write(encoderCount);
            writer.Write(pagePrinted);
        }
        #endregion
    }
}
