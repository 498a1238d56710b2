using Tsg.IO;

namespace V4Communications.V4Messages
{
    /// <summary>
    /// GUI_ACK_MSG body: the id of the command acknowledged, the engine's response code and the
    /// encoder count.
    /// </summary>
    public class AcknowledgeMsg : IBinaryReadWrite
    {
        public byte messageID;
        public uint responseCode;
        public uint encoderCount;

        #region IBinaryReadWrite Members
        public void Read(TsgBinaryReader reader)
        {
            messageID = reader.ReadByte();
            responseCode = reader.ReadUInt32();
            encoderCount = reader.ReadUInt32();
        }

        public void Write(TsgBinaryWriter writer)
        {
            writer.Write(messageID);
            writer.Write(responseCode);
            writer.Write(encoderCount);
        }
        #endregion
    }
}
