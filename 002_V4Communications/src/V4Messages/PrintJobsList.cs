/*
 * Decodes the engine's list of stored print jobs: an Int32 count, then that many entries, each a
 * file name, a 32-bit size and a job name. ReadList builds each PrintJobId with its parameterless
 * constructor and then calls its Read, so the nested type must keep that constructor.
 */
using System.Collections.Generic;
using Tsg.IO;

namespace V4Communications.V4Messages
{
    /// <summary>
    /// PRINT_JOBS_LIST_RETURN body: the jobs stored on the engine.
    /// </summary>
    public class PrintJobsList : IBinaryReadWrite
    {
        public class PrintJobId : IBinaryReadWrite
        {
            public string fileName;
            public uint fileSize;
            public string printJobName;

            public void Read(TsgBinaryReader reader)
            {
                fileName = V4Messages.ReadString(reader);
                fileSize = reader.ReadUInt32();
                printJobName = V4Messages.ReadString(reader);
            }

            public void Write(TsgBinaryWriter writer)
            {
                V4Messages.WriteString(writer, fileName);
                writer.Write(fileSize);
                V4Messages.WriteString(writer, printJobName);
            }
        }

        public List<PrintJobId> printJobs = new List<PrintJobId>();

        #region IBinaryReadWrite Members
        public void Read(TsgBinaryReader reader)
        {
            // Replaces the list rather than appending to it, so entries from an earlier Read are
            // dropped.
            printJobs = V4Messages.ReadList<PrintJobId>(reader);
        }

        public void Write(TsgBinaryWriter writer)
        {
            V4Messages.WriteList(writer, printJobs);
        }
        #endregion
    }
}
