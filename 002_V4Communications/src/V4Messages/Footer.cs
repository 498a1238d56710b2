/*
 * Reads and writes the single ETX byte that closes each frame; Size gives that length as a
 * constant so it can be counted without serializing.
 */
using Tsg.IO;

namespace V4Communications.V4Messages
{
    /// <summary>
    /// Frame footer: the ETX byte.
    /// </summary>
    public class Footer : IBinaryReadWrite
    {
        public const int Size = 1;

        public byte etx;

        #region IBinaryReadWrite Members
        public void Read(TsgBinaryReader reader)
        {
            etx = reader.ReadByte();
        }

        public void Write(TsgBinaryWriter writer)
        {
            writer.Write(etx);
        }
        #endregion
    }
}
