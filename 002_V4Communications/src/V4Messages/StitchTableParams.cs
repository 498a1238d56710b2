/*
 * Sends stitching parameters for four pens as four blocks of the same shape, in the order A, B, C,
 * D. Each block is a StitchTableVariables written field by field. The four fields start out as
 * fresh instances, so a pen that was never set goes out with every field zero. Read fills those
 * instances in place rather than replacing them.
 */
using Tsg.IO;

namespace V4Communications.V4Messages
{
    /// <summary>
    /// GENERATE_STITCHING_TABLE (153) body: the stitching parameters of pens A to D.
    /// </summary>
    public class StitchTableParams : IBinaryReadWrite
    {
        /// <summary>
        /// One pen's block: four option bytes, four UInt32 values, then two more bytes, 22 bytes in
        /// all.
        /// </summary>
        public class StitchTableVariables : IBinaryReadWrite
        {
            public byte printDirection;
            public byte columnSelect;
            public byte pixelOrdering;
            public byte flags;
            public uint leadingJetsToDisable;
            public uint trailingJetsToDisable;
            public uint firstImagePixel;
            public uint horizontalResolution;
            public byte firstImageSubPixel;
            public byte numOfColumns;

            public void Read(TsgBinaryReader reader)
            {
                printDirection = reader.ReadByte();
                columnSelect = reader.ReadByte();
                pixelOrdering = reader.ReadByte();
                // One byte passed through as sent; its bits are not interpreted here.
                flags = reader.ReadByte();
                leadingJetsToDisable = reader.ReadUInt32();
                trailingJetsToDisable = reader.ReadUInt32();
                firstImagePixel = reader.ReadUInt32();
                horizontalResolution = reader.ReadUInt32();
                // These two bytes come after the four UInt32 values, not with the other bytes, so
                // the order here cannot be regrouped by type.
                firstImageSubPixel = reader.ReadByte();
                numOfColumns = reader.ReadByte();
            }

            public void Write(TsgBinaryWriter writer)
            {
                writer.Write(printDirection);
                writer.Write(columnSelect);
                writer.Write(pixelOrdering);
                writer.Write(flags);
                writer.Write(leadingJetsToDisable);
                writer.Write(trailingJetsToDisable);
                writer.Write(firstImagePixel);
                writer.Write(horizontalResolution);
                writer.Write(firstImageSubPixel);
                writer.Write(numOfColumns);
            }
        }

        /// <summary>
        /// Created here so that Read can fill each pen without creating it first; setting one of
        /// these to null makes Read and Write throw.
        /// </summary>
        public StitchTableVariables penA = new StitchTableVariables();
        public StitchTableVariables penB = new StitchTableVariables();
        public StitchTableVariables penC = new StitchTableVariables();
        public StitchTableVariables penD = new StitchTableVariables();

        #region IBinaryReadWrite Members
        public void Read(TsgBinaryReader reader)
        {
            penA.Read(reader);
            penB.Read(reader);
            penC.Read(reader);
            penD.Read(reader);
        }

        public void Write(TsgBinaryWriter writer)
        {
            penA.Write(writer);
            penB.Write(writer);
            penC.Write(writer);
            penD.Write(writer);
        }
        #endregion
    }
}
