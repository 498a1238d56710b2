using Tsg.IO;

namespace V4Communications.V4Messages
{
    /// <summary>
    /// One chunk of the long EMBEDDED_DATABASE_FILE reply: the chunk's bytes, numbered from 1;
    /// the last call has no bytes and EndPartialMessage set.
    /// </summary>
    public class RequestEmbeddedDatabaseResponse : IBinaryReadWrite
    {
        public byte[] data = new byte[0];

        public int PartialMessageSequenceNumber { get; private set; }
        public bool EndPartialMessage { get; private set; }

        public RequestEmbeddedDatabaseResponse(int partialMessageSequenceNumber, bool endPartialMessage)
        {
            PartialMessageSequenceNumber = partialMessageSequenceNumber;
            EndPartialMessage = endPartialMessage;
        }

        #region IBinaryReadWrite Members
        public void Read(TsgBinaryReader reader)
        {
            data = reader.ReadBytes((int)reader.BytesRemaining);
        }

        public void Write(TsgBinaryWriter writer)
        {
            writer.Write(data);
        }
        #endregion
    }
}
