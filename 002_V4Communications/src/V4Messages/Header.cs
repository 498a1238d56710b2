/*
 * Reads and writes the fixed 8-byte frame header field by field, in the same order both ways, so
 * one layout serves sending and receiving.
 */
using Tsg.IO;

namespace V4Communications.V4Messages
{
    /// <summary>
    /// Frame header: stx (0), numBytesToFollow (1-4), checksum (5), receiveSequenceNum (6),
    /// messageID (7). numBytesToFollow counts everything after itself, up to and including the ETX.
    /// </summary>
    public class Header : IBinaryReadWrite
    {
        /// <summary>
        /// 1 + 4 + 1 + 1 + 1 bytes; a frame with a 10-byte body and the 1-byte footer has
        /// numBytesToFollow = 3 + 10 + 1 = 14, the 3 being checksum, sequence and id.
        /// </summary>
        public const int Size = 8;

        public byte stx;
        public uint numBytesToFollow;
        public byte checksum;
        public byte receiveSequenceNum;
        public byte messageID;

        #region IBinaryReadWrite Members
        public void Read(TsgBinaryReader reader)
        {
            stx = reader.ReadByte();
            numBytesToFollow = reader.ReadUInt32();
            checksum = reader.ReadByte();
            receiveSequenceNum = reader.ReadByte();
            messageID = reader.ReadByte();
        }

        public void Write(TsgBinaryWriter writer)
        {
            writer.Write(stx);
            writer.Write(numBytesToFollow);
            writer.Write(checksum);
            writer.Write(receiveSequenceNum);
            writer.Write(messageID);
        }
        #endregion
    }
}
