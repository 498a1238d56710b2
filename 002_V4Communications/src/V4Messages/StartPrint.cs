using Tsg.IO;

namespace V4Communications.V4Messages
{
    /// <summary>
    /// START_PRINT (86) body: the stored job to print by name, or an inline job record; a missing
    /// record goes out empty. Raw job data may follow it in the frame.
    /// </summary>
    public class StartPrint : IBinaryReadWrite
    {
        public string fileName;
        public JobRecord jobRecord;

        #region IBinaryReadWrite Members
        public void Read(TsgBinaryReader reader)
        {
            fileName = V4Messages.ReadString(reader);
            jobRecord = new JobRecord();
            jobRecord.Read(reader);
        }

        public void Write(TsgBinaryWriter writer)
        {
            V4Messages.WriteString(writer, fileName);
            (jobRecord ?? new JobRecord()).Write(writer);
        }
        #endregion
    }
}
