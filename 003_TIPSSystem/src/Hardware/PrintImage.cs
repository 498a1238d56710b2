using Tsg.IO;

namespace TIPSSystem.Hardware
{
    /// <summary>
    /// A 1-bit image as the print controllers take it: the header fields, then the rows of
    /// uiBytesWidth bytes each, top row first.
    /// </summary>
    public class PrintImage
    {
        public uint uiBitsWidth;
        public uint uiBytesWidth;
        public uint uiBitsHeight;
        public byte invertedPixels;
        public byte rotateImage;
        public byte flipVerticalAxis;
        public uint uiDataLength;
        public byte[] ucImageData;

        /// <summary>
        /// Writes the fields in declaration order; uiDataLength gives the number of image bytes.
        /// </summary>
        public void Write(TsgBinaryWriter writer)
        {
            writer.Write(uiBitsWidth);
            writer.Write(uiBytesWidth);
            writer.Write(uiBitsHeight);
            writer.Write(invertedPixels);
            writer.Write(rotateImage);
            writer.Write(flipVerticalAxis);
            writer.Write(uiDataLength);
            writer.Write(ucImageData, 0, (int)uiDataLength);
        }
    }
}
