/*
 * Carries one pen's stitch table: the pen id, an entry count, then that many 16-bit entries.
 */
using Tsg.IO;

namespace V4Communications.V4Messages
{
    /// <summary>
    /// One pen's stitch table: tableLength entries of 16 bits.
    /// </summary>
    public class StitchTable : IBinaryReadWrite
    {
        public byte penId;
        public uint tableLength;
        public ushort[] table;

        #region IBinaryReadWrite Members
        public void Read(TsgBinaryReader reader)
        {
            penId = reader.ReadByte();
            tableLength = reader.ReadUInt32();
            // The array is sized from the count on the wire, so a tableLength of 10 makes the loop
            // read 20 bytes of entries.
            table = new ushort[tableLength];
            for (int i = 0; i < table.Length; i++)
            {
                table[i] = reader.ReadUInt16();
            }
        }

        public void Write(TsgBinaryWriter writer)
        {
            writer.Write(penId);
            writer.Write(tableLength);
            // tableLength must equal table.Length before writing, because the count and the
            // entries are written separately.
            foreach (ushort entry in table)
            {
                writer.Write(entry);
            }
        }
        #endregion
    }
}
