/*
 * Decodes and encodes the 12-byte answer to an image preview: three unsigned 32-bit values, the
 * page number, then width and height in pixels.
 */
using Tsg.IO;

namespace V4Communications.V4Messages
{
    /// <summary>
    /// IMAGE_PREVIEW_RESPONSE body: the page and the size of its preview image.
    /// </summary>
    public class ImagePreviewData : IBinaryReadWrite
    {
        public uint PageNumber;
        public uint M_Width_Pixels;
        public uint M_Height_Pixels;

        #region IBinaryReadWrite Members
        /// <summary>
        /// Order is page, width, height; Write mirrors it so a written body reads back into the
        /// same fields.
        /// </summary>
        public void Read(TsgBinaryReader reader)
        {
            PageNumber = reader.ReadUInt32();
            M_Width_Pixels = reader.ReadUInt32();
            M_Height_Pixels = reader.ReadUInt32();
        }

        public void Write(TsgBinaryWriter writer)
        {
            writer.Write(PageNumber);
            writer.Write(M_Width_Pixels);
            writer.Write(M_Height_Pixels);
        }
        #endregion
    }
}
