/*
 * Holds the communications set-up and serializes it in one fixed order: flash flag, schema, both
 * serial ports, the Ethernet buffer size, a counted list of protocol slots, the message routing
 * block and the UDP flag. The constructor makes a usable default with serial B on port 1 and four
 * raw protocol slots. Read rebuilds the slot list from the data, letting ProtocolCfg.Read build
 * each slot.
 */
using System.Collections.Generic;
using Tsg.IO;

namespace V4Communications.V4Messages
{
    /// <summary>
    /// LOAD_COMMUNICATIONS_CONFIG (154) body: the serial ports, the 4 protocol slots and where
    /// each kind of message is sent.
    /// </summary>
    public class PortConfiguration : IBinaryReadWrite
    {
        private const int PROTOCOL_COUNT = 4;

        /// <summary>
        /// The port each kind of message goes out on.
        /// </summary>
        public class MsgRedirect : IBinaryReadWrite
        {
            public byte printControl;
            public byte status1;
            public byte debug;
            public byte status2;
            public byte ioEvents;
            public byte penStatus;

            public void Read(TsgBinaryReader reader)
            {
                printControl = reader.ReadByte();
                status1 = reader.ReadByte();
                debug = reader.ReadByte();
                status2 = reader.ReadByte();
                ioEvents = reader.ReadByte();
                penStatus = reader.ReadByte();
            }

            public void Write(TsgBinaryWriter writer)
            {
                writer.Write(printControl);
                writer.Write(status1);
                writer.Write(debug);
                writer.Write(status2);
                writer.Write(ioEvents);
                writer.Write(penStatus);
            }
        }

        public byte storeToFlash;
        public uint schema;
        public SerialConfig serialAConfig = new SerialConfig();
        public SerialConfig serialBConfig = new SerialConfig();
        public uint masterEthernetBufferSize;
        public List<ProtocolCfg> protocol = new List<ProtocolCfg>();
        public MsgRedirect msgRedirect = new MsgRedirect();
        public byte disableUDPMsgs;

        public PortConfiguration()
        {
            // Only serial B's port is changed from its SerialConfig default.
            serialBConfig.port = 1;
            for (int i = 0; i < PROTOCOL_COUNT; i++)
            {
                // Defaults are raw slots; a binary slot must be put in as a BinaryProtocolCfg in
                // its place.
                protocol.Add(new RawProtocolCfg());
            }
        }

        #region IBinaryReadWrite Members
        public void Read(TsgBinaryReader reader)
        {
            storeToFlash = reader.ReadByte();
            schema = reader.ReadUInt32();
            serialAConfig.Read(reader);
            serialBConfig.Read(reader);
            masterEthernetBufferSize = reader.ReadUInt32();
            // The slot count is read as an Int32 to match Write's protocol.Count and is taken as
            // is, so a count other than 4 gives that many slots.
            int count = reader.ReadInt32();
            protocol = new List<ProtocolCfg>();
            for (int i = 0; i < count; i++)
            {
                // The static ProtocolCfg.Read builds each slot; the list was replaced just above,
                // so none of the constructor's default slots remain.
                protocol.Add(ProtocolCfg.Read(reader));
            }
            msgRedirect.Read(reader);
            disableUDPMsgs = reader.ReadByte();
        }

        public void Write(TsgBinaryWriter writer)
        {
            writer.Write(storeToFlash);
            writer.Write(schema);
            serialAConfig.Write(writer);
            serialBConfig.Write(writer);
            writer.Write(masterEthernetBufferSize);
            // protocol.Count is an int, written as the Int32 that Read expects before the slots.
            writer.Write(protocol.Count);
            foreach (ProtocolCfg cfg in protocol)
            {
                cfg.Write(writer);
            }
            msgRedirect.Write(writer);
            writer.Write(disableUDPMsgs);
        }
        #endregion
    }
}
