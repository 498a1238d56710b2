/*
 * Holds one PortConfiguration for the V4 communication layer and copies it to and from a
 * "communicationConfig" settings section. It covers two serial ports, numbered protocol slots,
 * message redirect flags and a few single values. Save writes every part unconditionally,
 * flattening array fields into comma-separated text. Load enters only the subsections that exist
 * and reads each value with the current one as its default, so anything absent keeps what the
 * object already held. Protocol slots are rebuilt as new objects of the type named in the file and
 * placed at the matching list position.
 */
using System;
using System.Linq;
using Tsg.Utilities;
using Ips.Interface;
using System.Windows.Forms;
using V4Communications.V4Messages;

namespace TIPSSystem.Configuration
{
    public class CommunicationConfig : ISerializer
    {
        #region Properties

        /// <summary>
        /// Exposes the instance itself, not a copy, so callers edit the values that Save writes and
        /// see the values that Load fills in.
        /// </summary>
        public PortConfiguration PortConfiguration { get { return m_portConfiguration; } }

        #endregion

        #region Attributes

        private V4Communications.V4Messages.PortConfiguration m_portConfiguration;

        #endregion

        #region Constructors

        public CommunicationConfig()
        {
            Init();
        }

        private void Init()
        {
            // The initial field values of this fresh object serve as the fallbacks for every Load
            // read, because Load passes each field's current value as the default.
            m_portConfiguration = new V4Communications.V4Messages.PortConfiguration();
        }

        #endregion

        #region ISerializer Members

        public void Save(Serializer serializer)
        {
            // Everything is written inside one section, and each BeginSection below is closed by
            // its own EndSection. Under it, the nesting is serialAConfig, serialBConfig, protocols
            // with protocolN, and msgRedirect.
            serializer.BeginSection("communicationConfig");

            serializer.Write("storeToFlash", m_portConfiguration.storeToFlash);
            serializer.Write("schema", m_portConfiguration.schema);

            serializer.BeginSection("serialAConfig");
            serializer.Write("portNumber", m_portConfiguration.serialAConfig.port);
            serializer.Write("baudRate", m_portConfiguration.serialAConfig.baud);
            serializer.Write("stopBits", m_portConfiguration.serialAConfig.stopBits);
            serializer.Write("dataBits", m_portConfiguration.serialAConfig.bits);
            // Parity is stored by its enum name, and Load parses it back ignoring case.
            serializer.Write("parity", m_portConfiguration.serialAConfig.parity.ToString());
            serializer.EndSection();

            serializer.BeginSection("serialBConfig");
            serializer.Write("portNumber", m_portConfiguration.serialBConfig.port);
            serializer.Write("baudRate", m_portConfiguration.serialBConfig.baud);
            serializer.Write("stopBits", m_portConfiguration.serialBConfig.stopBits);
            serializer.Write("dataBits", m_portConfiguration.serialBConfig.bits);
            serializer.Write("parity", m_portConfiguration.serialBConfig.parity.ToString());
            serializer.EndSection();

            serializer.Write("masterEthernetBufferSize", m_portConfiguration.masterEthernetBufferSize);

            serializer.BeginSection("protocols");
            // Slots are named from 1, so list index 0 is written as "protocol1". Every one of the
            // Count slots is written, but Load only looks for protocol1 to protocol4.
            for (int i=0; i<m_portConfiguration.protocol.Count; i++)
            {
                ProtocolCfg protocol = m_portConfiguration.protocol[i];
                String name = String.Format("protocol{0}", i+1);

                serializer.BeginSection(name);

                // The type is written by name and decides which extra keys follow. Binary adds
                // commandMode, ASCII adds its framing keys and match tables, and any other type
                // writes only these four common keys.
                serializer.Write("type", protocol.type.ToString());
                serializer.Write("schema", protocol.schema);
                serializer.Write("bufferSize", protocol.bufferSize);
                serializer.Write("timeout", protocol.timeout);

                switch (protocol.type)
                {
                    case ProtocolCfg.V4ProtocolEnum.Binary:
                        // The cast depends on the object's class matching its type field; Load
                        // keeps them matched by setting type on the object it has just created.
                        BinaryProtocolCfg bcfg = (BinaryProtocolCfg)protocol;
                        serializer.Write("commandMode", bcfg.commandMode);
                        break;
                    case ProtocolCfg.V4ProtocolEnum.ASCII:
                        ASCIIProtocolCfg acfg = (ASCIIProtocolCfg)protocol;

                        serializer.Write("preambleDef", acfg.preambleDef);
                        serializer.Write("postambleDef", acfg.postambleDef);
                        serializer.Write("lineTerm1Def", acfg.lineTerm1Def);
                        serializer.Write("lineTerm2Def", acfg.lineTerm2Def);
                        serializer.Write("endOfPageDef", acfg.endOfPageDef);
                        serializer.Write("verbose", acfg.verbose);

                        // matchString is a two-dimensional array flattened row by row, so cell [x,
                        // y] goes to position x*length + y. With 2 rows of 3, cell [1, 2] is entry
                        // 5. Load uses the same formula to rebuild it.
                        int width= acfg.matchString.GetLength(0);
                        int length= acfg.matchString.GetLength(1);
                        String[] entries = new String[width*length];
                        int index = 0;

                        for (int x=0; x<width; x++) {
                            for (int y=0; y<length; y++) {
                                entries[index++] = acfg.matchString[x, y].ToString();
                            }
                        }

                        serializer.Write("matchString", String.Join(",", entries));

                        // Event values are written in array order, and Load reads them back by
                        // position.
                        String[] events = new String[acfg.matchEvent.Length];
                        for (int x=0; x<acfg.matchEvent.Length; x++) {
                            events[x] = acfg.matchEvent[x].ToString();
                        }
                        serializer.Write("matchEvent", String.Join(",", events));

                        break;
                }
                serializer.EndSection();
            }
            serializer.EndSection();

            serializer.BeginSection("msgRedirect");
            serializer.Write("printControl", m_portConfiguration.msgRedirect.printControl);
            serializer.Write("status1", m_portConfiguration.msgRedirect.status1);
            serializer.Write("debug", m_portConfiguration.msgRedirect.debug);
            serializer.Write("status2", m_portConfiguration.msgRedirect.status2);
            serializer.Write("ioEvents", m_portConfiguration.msgRedirect.ioEvents);
            serializer.Write("penStatus", m_portConfiguration.msgRedirect.penStatus);
            serializer.EndSection();

            serializer.Write("disableUDPMsgs", m_portConfiguration.disableUDPMsgs);

            serializer.EndSection();
        }

        public void Load(Serializer serializer)
        {
            // If the section is absent, nothing is read and the whole configuration keeps its
            // current values.
            if (serializer.IsSectionExists("communicationConfig"))
            {
                serializer.BeginSection("communicationConfig");

                // Each Read receives the field's current value as its default argument.
                m_portConfiguration.storeToFlash = serializer.Read("storeToFlash", m_portConfiguration.storeToFlash);
                m_portConfiguration.schema = serializer.Read("schema", m_portConfiguration.schema);

                m_portConfiguration.masterEthernetBufferSize = serializer.Read("masterEthernetBufferSize", m_portConfiguration.masterEthernetBufferSize);

                #region SerialAConfig
                if (serializer.IsSectionExists("serialAConfig"))
                {
                    serializer.BeginSection("serialAConfig");

                    m_portConfiguration.serialAConfig.port = serializer.Read("portNumber",m_portConfiguration.serialAConfig.port);
                    m_portConfiguration.serialAConfig.baud = serializer.Read("baudRate",m_portConfiguration.serialAConfig.baud);
                    m_portConfiguration.serialAConfig.stopBits = serializer.Read("stopBits",m_portConfiguration.serialAConfig.stopBits);
                    m_portConfiguration.serialAConfig.bits = serializer.Read("dataBits",m_portConfiguration.serialAConfig.bits);
                    // The parity text is matched to SerialConfig.ParityMode ignoring case. A name
                    // that is not a member makes Enum.Parse throw ArgumentException, which this
                    // method does not catch.
                    m_portConfiguration.serialAConfig.parity = (SerialConfig.ParityMode)Enum.Parse(typeof(SerialConfig.ParityMode), serializer.Read("parity", m_portConfiguration.serialAConfig.parity.ToString()), true);

                    serializer.EndSection();
                }
                #endregion

                #region SerialBConfig
                if (serializer.IsSectionExists("serialBConfig"))
                {
                    serializer.BeginSection("serialBConfig");

                    m_portConfiguration.serialBConfig.port = serializer.Read("portNumber",m_portConfiguration.serialBConfig.port);
                    m_portConfiguration.serialBConfig.baud = serializer.Read("baudRate",m_portConfiguration.serialBConfig.baud);
                    m_portConfiguration.serialBConfig.stopBits = serializer.Read("stopBits",m_portConfiguration.serialBConfig.stopBits);
                    m_portConfiguration.serialBConfig.bits = serializer.Read("dataBits",m_portConfiguration.serialBConfig.bits);
                    m_portConfiguration.serialBConfig.parity = (SerialConfig.ParityMode)Enum.Parse(typeof(SerialConfig.ParityMode), serializer.Read("parity", m_portConfiguration.serialBConfig.parity.ToString()), true);

                    serializer.EndSection();
                }
                #endregion

                #region Protocols
                if (serializer.IsSectionExists("protocols"))
                {
                    serializer.BeginSection("protocols");
                    // Exactly four slots, protocol1 to protocol4, are checked, and each one found
                    // replaces list position i, so the list must already hold at least i+1
                    // elements.
                    for (int i=0; i<4; i++)
                    {
                        String name = String.Format("protocol{0}", i+1);

                        if (serializer.IsSectionExists(name))
                        {
                            serializer.BeginSection(name);

                            ProtocolCfg.V4ProtocolEnum type =
                                (ProtocolCfg.V4ProtocolEnum)serializer.Read("type", (ProtocolCfg.V4ProtocolEnum)(-1), typeof(ProtocolCfg.V4ProtocolEnum));

                            ProtocolCfg cfg=null;

                            // Only Raw, Binary and ASCII produce an object. Any other type read
                            // from the file leaves cfg null, so the slot is skipped and the
                            // existing list entry stays as it was.
                            switch (type) {
                                case ProtocolCfg.V4ProtocolEnum.Raw:
                                    cfg = new RawProtocolCfg();
                                    break;
                                case ProtocolCfg.V4ProtocolEnum.Binary:
                                    cfg = new BinaryProtocolCfg();
                                    break;
                                case ProtocolCfg.V4ProtocolEnum.ASCII:
                                    cfg = new ASCIIProtocolCfg();
                                    break;
                            }

                            if (cfg != null) {
                                cfg.type = type;
                                // Defaults here come from the newly created object, not from the
                                // object previously in the slot, so a missing key resets that
                                // field to the constructor value.
                                cfg.schema = serializer.Read("schema",cfg.schema);
                                cfg.bufferSize = serializer.Read("bufferSize",cfg.bufferSize);
                                cfg.timeout = serializer.Read("timeout",cfg.timeout);

                                switch (cfg.type)
                                {
                                    case ProtocolCfg.V4ProtocolEnum.Binary:
                                        BinaryProtocolCfg bcfg = (BinaryProtocolCfg)cfg;
                                        bcfg.commandMode = serializer.Read("commandMode",bcfg.commandMode);
                                        break;
                                    case ProtocolCfg.V4ProtocolEnum.ASCII:
                                        ASCIIProtocolCfg acfg = (ASCIIProtocolCfg)cfg;

                                        acfg.preambleDef = serializer.Read("preambleDef",acfg.preambleDef);
                                        acfg.postambleDef = serializer.Read("postambleDef",acfg.postambleDef);
                                        acfg.lineTerm1Def = serializer.Read("lineTerm1Def",acfg.lineTerm1Def);
                                        acfg.lineTerm2Def = serializer.Read("lineTerm2Def",acfg.lineTerm2Def);
                                        acfg.endOfPageDef = serializer.Read("endOfPageDef",acfg.endOfPageDef);
                                        acfg.verbose = serializer.Read("verbose",acfg.verbose);

                                        String mstr = serializer.Read("matchString", "");
                                        // An empty matchString text leaves the new object's array
                                        // exactly as constructed.
                                        if (mstr.Length>0) 
                                        {
                                            String[] mvals = mstr.Split(',');
                                            int width = acfg.matchString.GetLength(0);
                                            int length = acfg.matchString.GetLength(1);

                                            for (int x=0; x<width; x++) 
                                            {
                                                for (int y=0; y<length; y++) 
                                                {
                                                    try 
                                                    {
                                                        // Uses the same row-by-row position as Save. Text
                                                        // that is not a byte value, or a position beyond the
                                                        // end when the text has too few entries, throws here
                                                        // and is swallowed, leaving that cell unchanged.
                                                        // Extra entries are ignored.
                                                        acfg.matchString[x, y] = Byte.Parse(mvals[x*length+y]);
                                                    }
                                                    catch 
                                                    {
                                                        //do nothing
                                                    }
                                                }
                                            }
                                        }

                                        String mvnt = serializer.Read("matchEvent", "");
                                        if (mvnt.Length>0)
                                        {
                                            String[] mvnts = mvnt.Split(',');
                                            // Only as many events as both the array and the text
                                            // allow are set; for example, with 8 slots and 5
                                            // values, slots 5-7 keep their constructed values.
                                            // Unparseable values are skipped the same way.
                                            for (int x=0; x<acfg.matchEvent.Length && x<mvnts.Length; x++) 
                                            {
                                                try 
                                                {
                                                    acfg.matchEvent[x] = UInt32.Parse(mvnts[x]);
                                                }
                                                catch 
                                                {
                                                    //do nothing
                                                }
                                            }
                                        }

                                        break;
                                }

                                // The whole slot is replaced by the new object, discarding the one
                                // that was there before.
                                m_portConfiguration.protocol[i] = cfg;
                            }

                            serializer.EndSection();
                        }
                    }
                    serializer.EndSection();
                }
                #endregion

                #region MessageRedirect
                if (serializer.IsSectionExists("msgRedirect"))
                {
                    serializer.BeginSection("msgRedirect");

                    // Each redirect flag falls back to its current value when read, like the
                    // fields above.
                    m_portConfiguration.msgRedirect.printControl = serializer.Read("printControl", m_portConfiguration.msgRedirect.printControl);
                    m_portConfiguration.msgRedirect.status1 = serializer.Read("status1", m_portConfiguration.msgRedirect.status1);
                    m_portConfiguration.msgRedirect.debug = serializer.Read("debug", m_portConfiguration.msgRedirect.debug);
                    m_portConfiguration.msgRedirect.status2 = serializer.Read("status2", m_portConfiguration.msgRedirect.status2);
                    m_portConfiguration.msgRedirect.ioEvents = serializer.Read("ioEvents", m_portConfiguration.msgRedirect.ioEvents);
                    m_portConfiguration.msgRedirect.penStatus = serializer.Read("penStatus", m_portConfiguration.msgRedirect.penStatus);

                    serializer.EndSection();
                }
                #endregion

                m_portConfiguration.disableUDPMsgs = serializer.Read("disableUDPMsgs", m_portConfiguration.disableUDPMsgs);

                serializer.EndSection();
            }
        }
        #endregion
    }
}
