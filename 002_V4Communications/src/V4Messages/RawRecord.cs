using Tsg.IO;

namespace V4Communications.V4Messages
{
    /// <summary>
    /// A record the host passes through without looking inside: its bytes, preceded by their count.
    /// </summary>
    public class RawRecord : IBinaryReadWrite
    {
        public byte[] data = new byte[0];

        #region IBinaryReadWrite Members
        public void Read(TsgBinaryReader reader)
        {
            data = reader.ReadBytes(reader.ReadInt32());
        }

        public void Write(TsgBinaryWriter writer)
        {
            writer.Write(data, true);
        }
        #endregion
    }
}
