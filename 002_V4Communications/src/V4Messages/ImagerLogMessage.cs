/*
 * Moves one engine log line to and from the wire through the shared V4Messages string helpers: an
 * Int32 byte count, then ASCII; a null line goes out empty.
 */
using Tsg.IO;

namespace V4Communications.V4Messages
{
    /// <summary>
    /// LOG_ENTRY_EVENT body: one line of the engine's log.
    /// </summary>
    public class ImagerLogMessage : IBinaryReadWrite
    {
        public string logMessage;

        #region IBinaryReadWrite Members
        public void Read(TsgBinaryReader reader)
        {
            logMessage = V4Messages.ReadString(reader);
        }

        public void Write(TsgBinaryWriter writer)
        {
            V4Messages.WriteString(writer, logMessage);
        }
        #endregion
    }
}
