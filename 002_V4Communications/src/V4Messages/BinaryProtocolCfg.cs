/*
 * Marks a protocol slot as binary and carries its one extra setting, the command mode byte, to and
 * from the wire.
 */
using Tsg.IO;

namespace V4Communications.V4Messages
{
    /// <summary>
    /// A protocol slot that takes binary commands.
    /// </summary>
    public class BinaryProtocolCfg : ProtocolCfg
    {
        public byte commandMode;

        public BinaryProtocolCfg()
        {
            // Set in the constructor so every instance built here reports Binary as its slot type.
            type = V4ProtocolEnum.Binary;
        }

        protected override void ReadFields(TsgBinaryReader reader)
        {
            commandMode = reader.ReadByte();
        }

        protected override void WriteFields(TsgBinaryWriter writer)
        {
            writer.Write(commandMode);
        }
    }
}
