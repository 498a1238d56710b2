/*
 * Carries the engine's power-up report: a 32-bit firmware revision, then three ASCII strings, each
 * preceded by its Int32 length. Read and Write handle the fields in the same order, so changing
 * one without the other misaligns every later field.
 */
using Tsg.IO;

namespace V4Communications.V4Messages
{
    /// <summary>
    /// POWER_UP_MSG body. FirmwareRevision is decimal M.mm.bb.rr (e.g. 5060526) and sets the
    /// hardware type.
    /// </summary>
    public class PowerUpMsg : IBinaryReadWrite
    {
        /// <summary>
        /// The decimal digits group as M.mm.bb.rr, so 5060526 splits into 5, 06, 05 and 26.
        /// </summary>
        public uint FirmwareRevision;
        public string ProtocolRevision;
        public string InternalInkDB;
        public string ExternalInkDB;

        #region IBinaryReadWrite Members
        public void Read(TsgBinaryReader reader)
        {
            FirmwareRevision = reader.ReadUInt32();
            ProtocolRevision = V4Messages.ReadString(reader);
            InternalInkDB = V4Messages.ReadString(reader);
            ExternalInkDB = V4Messages.ReadString(reader);
        }

        public void Write(TsgBinaryWriter writer)
        {
            writer.Write(FirmwareRevision);
            // A null string goes out as an empty one and reads back as empty, not null.
            V4Messages.WriteString(writer, ProtocolRevision);
            V4Messages.WriteString(writer, InternalInkDB);
            V4Messages.WriteString(writer, ExternalInkDB);
        }
        #endregion
    }
}
