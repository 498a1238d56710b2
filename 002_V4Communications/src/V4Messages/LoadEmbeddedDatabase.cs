using System.IO;
using Tsg.IO;

namespace V4Communications.V4Messages
{
    /// <summary>
    /// LOAD_EMBEDDED_DATABASE (155) body: the contents of dataFile, streamed from the file as a
    /// long message. Read stores a received body into dataFile.
    /// </summary>
    public class LoadEmbeddedDatabase : IBinaryReadWrite, ILongMessageBuilder
    {
        public string dataFile;

        #region IBinaryReadWrite Members
        public void Read(TsgBinaryReader reader)
        {
            File.WriteAllBytes(dataFile, reader.ReadBytes((int)reader.BytesRemaining));
        }

        public void Write(TsgBinaryWriter writer)
        {
            writer.Write(File.ReadAllBytes(dataFile));
        }
        #endregion

        #region ILongMessageBuilder Members
        int ILongMessageBuilder.GetDataLength()
        {
            return (int)new FileInfo(dataFile).Length;
        }

        int ILongMessageBuilder.FillBuffer(byte[] buffer, int startPosition)
        {
            using (FileStream stream = File.OpenRead(dataFile))
            {
                stream.Seek(startPosition, SeekOrigin.Begin);
                return stream.Read(buffer, 0, buffer.Length);
            }
        }
        #endregion
    }
}
