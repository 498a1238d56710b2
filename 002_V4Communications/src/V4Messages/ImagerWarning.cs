/*
 * Carries one 32-bit warning code and turns it into readable text through the shared message
 * table.
 */
using Tsg.IO;

namespace V4Communications.V4Messages
{
    /// <summary>
    /// IMAGER_WARNING_EVENT body: the ImagerWarnings code.
    /// </summary>
    public class ImagerWarning : IBinaryReadWrite
    {
        public uint warningCode;

        #region IBinaryReadWrite Members
        public void Read(TsgBinaryReader reader)
        {
            warningCode = reader.ReadUInt32();
        }

        public void Write(TsgBinaryWriter writer)
        {
            writer.Write(warningCode);
        }
        #endregion

        public override string ToString()
        {
            // Codes past the end of WARNING_MESSAGES fall back to the bare number: with a 5-entry
            // table, code 2 prints "2 " plus entry 2, while code 7 prints just "7".
            if (warningCode < V4Messages.WARNING_MESSAGES.Length)
            {
                return string.Format("{0} {1}", warningCode, V4Messages.WARNING_MESSAGES[warningCode]);
            }
            return warningCode.ToString();
        }
    }
}
