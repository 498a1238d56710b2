using Tsg.IO;

namespace V4Communications.V4Messages
{
    /// <summary>
    /// IMAGER_ERROR_EVENT body: the ImagerErrors code, then the first word of its detail (the
    /// command id for errors 2 and 9, the pen for 29).
    /// </summary>
    public class ImagerError : IBinaryReadWrite
    {
        public uint ErrorCode;
        public uint ErrorData;

        #region IBinaryReadWrite Members
        public void Read(TsgBinaryReader reader)
        {
            ErrorCode = reader.ReadUInt32();
            ErrorData = reader.ReadUInt32();
        }

        public void Write(TsgBinaryWriter writer)
        {
            writer.Write(ErrorCode);
            writer.Write(ErrorData);
        }
        #endregion
    }
}
