/*
 * Carries a record count as one unsigned 32-bit value; Read and Write handle only that field, so
 * the body is four bytes.
 */
using Tsg.IO;

namespace V4Communications.V4Messages
{
    /// <summary>
    /// RECORD_COUNT body.
    /// </summary>
    public class RequestRecordCountResponse : IBinaryReadWrite
    {
        public uint recordCount;

        #region IBinaryReadWrite Members
        public void Read(TsgBinaryReader reader)
        {
            recordCount = reader.ReadUInt32();
        }

        public void Write(TsgBinaryWriter writer)
        {
            writer.Write(recordCount);
        }
        #endregion
    }
}
