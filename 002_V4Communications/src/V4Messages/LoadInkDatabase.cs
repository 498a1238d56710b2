/*
 * Carries a 32-bit schema revision followed by the ink database text, using the shared V4Messages
 * string helpers on both paths so reading and writing agree on the string format.
 */
using Tsg.IO;

namespace V4Communications.V4Messages
{
    /// <summary>
    /// LOAD_INK_DATABASE (178) body: the ink database XML.
    /// </summary>
    public class LoadInkDatabase : IBinaryReadWrite
    {
        public int schemaRevision;
        public string contents;

        #region IBinaryReadWrite Members
        public void Read(TsgBinaryReader reader)
        {
            schemaRevision = reader.ReadInt32();
            contents = V4Messages.ReadString(reader);
        }

        public void Write(TsgBinaryWriter writer)
        {
            writer.Write(schemaRevision);
            V4Messages.WriteString(writer, contents);
        }
        #endregion
    }
}
