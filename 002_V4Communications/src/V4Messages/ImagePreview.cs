/*
 * Reads and writes the five one-byte settings of an image preview request in a fixed order, so the
 * body is always exactly 5 bytes.
 */
using Tsg.IO;

namespace V4Communications.V4Messages
{
    /// <summary>
    /// IMAGE_PREVIEW (179) body.
    /// </summary>
    public class ImagePreview : IBinaryReadWrite
    {
        public byte Next_Buffer;
        public byte SendOnStaticChanges;
        public byte BufferFormat;
        public byte ImagerPolarity;
        public byte FormatData;

        #region IBinaryReadWrite Members
        /// <summary>
        /// Read and Write must list the fields in the same order; swapping two would shift every
        /// later byte and mislabel them on the other side.
        /// </summary>
        public void Read(TsgBinaryReader reader)
        {
            Next_Buffer = reader.ReadByte();
            SendOnStaticChanges = reader.ReadByte();
            BufferFormat = reader.ReadByte();
            ImagerPolarity = reader.ReadByte();
            FormatData = reader.ReadByte();
        }

        public void Write(TsgBinaryWriter writer)
        {
            writer.Write(Next_Buffer);
            writer.Write(SendOnStaticChanges);
            writer.Write(BufferFormat);
            writer.Write(ImagerPolarity);
            writer.Write(FormatData);
        }
        #endregion
    }
}
