using Tsg.IO;

namespace V4Communications.V4Messages
{
    /// <summary>
    /// LOGGING_REQUEST (72) body: ImagerLogLevels filters for the Ethernet and standard I/O logs.
    /// </summary>
    public class LoggingRequest : IBinaryReadWrite
    {
        public uint ethernetFilter;
        public uint standardIoFilter;

        #region IBinaryReadWrite Members
        public void Read(TsgBinaryReader reader)
        {
            ethernetFilter = reader.ReadUInt32();
            standardIoFilter = reader.ReadUInt32();
        }

        public void Write(TsgBinaryWriter writer)
        {
            writer.Write(ethernetFilter);
            writer.Write(standardIoFilter);
        }
        #endregion
    }
}
