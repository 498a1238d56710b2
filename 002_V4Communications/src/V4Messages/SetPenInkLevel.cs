/*
 * Sets one pen's ink count, a 64-bit value sent as two UInt32 halves.
 */
using Tsg.IO;

namespace V4Communications.V4Messages
{
    /// <summary>
    /// SET_PEN_INK_LEVEL (177) body: the 64-bit count as low and high halves.
    /// </summary>
    public class SetPenInkLevel : IBinaryReadWrite
    {
        public byte PenID;
        public uint Lcount;
        public uint Ucount;

        #region IBinaryReadWrite Members
        public void Read(TsgBinaryReader reader)
        {
            PenID = reader.ReadByte();
            // The low half comes first here, unlike SetPenConfiguration's thresholds; the count is
            // ((ulong)Ucount << 32) | Lcount.
            Lcount = reader.ReadUInt32();
            Ucount = reader.ReadUInt32();
        }

        public void Write(TsgBinaryWriter writer)
        {
            writer.Write(PenID);
            writer.Write(Lcount);
            writer.Write(Ucount);
        }
        #endregion
    }
}
