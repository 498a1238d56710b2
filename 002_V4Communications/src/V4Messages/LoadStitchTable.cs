/*
 * Wraps a StitchTable as the whole message body; the instance is created up front and Read fills
 * it in place, so Write works before any read.
 */
using Tsg.IO;

namespace V4Communications.V4Messages
{
    /// <summary>
    /// LOAD_STITCH_TABLE (56) and LOAD_STITCH_TABLE_ZERO_OFFSET (57) body.
    /// </summary>
    public class LoadStitchTable : IBinaryReadWrite
    {
        public StitchTable stitchTable = new StitchTable();

        #region IBinaryReadWrite Members
        public void Read(TsgBinaryReader reader)
        {
            stitchTable.Read(reader);
        }

        public void Write(TsgBinaryWriter writer)
        {
            stitchTable.Write(writer);
        }
        #endregion
    }
}
