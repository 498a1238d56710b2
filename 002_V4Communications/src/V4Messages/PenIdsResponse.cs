/*
 * Holds the cartridge ids reported for the pens as a list, read and written through the shared
 * V4Messages list helpers.
 */
using System.Collections.Generic;
using Tsg.IO;

namespace V4Communications.V4Messages
{
    /// <summary>
    /// PEN_IDS body: the cartridge id of each pen, in pen order (A, B, ...).
    /// </summary>
    public class PenIdsResponse : IBinaryReadWrite
    {
        /// <summary>
        /// Wraps one 4-byte id in an IBinaryReadWrite class so it can be an element of those list
        /// helpers.
        /// </summary>
        public class PenCartridgeId : IBinaryReadWrite
        {
            public uint penId;

            public void Read(TsgBinaryReader reader)
            {
                penId = reader.ReadUInt32();
            }

            public void Write(TsgBinaryWriter writer)
            {
                writer.Write(penId);
            }
        }

        public List<PenCartridgeId> PenIds = new List<PenCartridgeId>();

        #region IBinaryReadWrite Members
        public void Read(TsgBinaryReader reader)
        {
            // Replaces the list outright; its length follows the data, one entry per reported pen.
            PenIds = V4Messages.ReadList<PenCartridgeId>(reader);
        }

        public void Write(TsgBinaryWriter writer)
        {
            V4Messages.WriteList(writer, PenIds);
        }
        #endregion
    }
}
