using Tsg.IO;

namespace V4Communications.V4Messages
{
    /// <summary>
    /// One protocol slot of PortConfiguration. On the wire the type comes first and decides which
    /// subclass's fields follow the shared ones.
    /// </summary>
    public class ProtocolCfg
    {
        public enum V4ProtocolEnum
        {
            Raw,
            Binary,
            ASCII
        }

        public V4ProtocolEnum type;
        public uint schema;
        public uint bufferSize;
        public uint timeout;

        /// <summary>
        /// Reads a slot written by Write, as the subclass its type names.
        /// </summary>
        internal static ProtocolCfg Read(TsgBinaryReader reader)
        {
            V4ProtocolEnum type = (V4ProtocolEnum)reader.ReadByte();
            ProtocolCfg cfg;
            switch (type)
            {
                case V4ProtocolEnum.Binary:
                    cfg = new BinaryProtocolCfg();
                    break;
                case V4ProtocolEnum.ASCII:
                    cfg = new ASCIIProtocolCfg();
                    break;
                default:
                    cfg = new RawProtocolCfg();
                    break;
            }
            cfg.type = type;
            cfg.schema = reader.ReadUInt32();
            cfg.bufferSize = reader.ReadUInt32();
            cfg.timeout = reader.ReadUInt32();
            cfg.ReadFields(reader);
            return cfg;
        }

        internal void Write(TsgBinaryWriter writer)
        {
            writer.Write((byte)type);
            writer.Write(schema);
            writer.Write(bufferSize);
            writer.Write(timeout);
            WriteFields(writer);
        }

        protected virtual void ReadFields(TsgBinaryReader reader)
        {
        }

        protected virtual void WriteFields(TsgBinaryWriter writer)
        {
        }
    }
}
