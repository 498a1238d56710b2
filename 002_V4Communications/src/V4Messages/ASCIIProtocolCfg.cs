using Tsg.IO;

namespace V4Communications.V4Messages
{
    /// <summary>
    /// A protocol slot that takes text: its framing characters, and MATCH_COUNT match strings of
    /// MATCH_LENGTH bytes, each raising the event of the same index. matchString goes out as its
    /// row count, its column count, then the bytes row by row.
    /// </summary>
    public class ASCIIProtocolCfg : ProtocolCfg
    {
        private const int MATCH_COUNT = 4;
        private const int MATCH_LENGTH = 16;

        public byte preambleDef;
        public byte postambleDef;
        public byte lineTerm1Def;
        public byte lineTerm2Def;
        public byte endOfPageDef;
        public byte verbose;
        public byte[,] matchString = new byte[MATCH_COUNT, MATCH_LENGTH];
        public uint[] matchEvent = new uint[MATCH_COUNT];

        public ASCIIProtocolCfg()
        {
            type = V4ProtocolEnum.ASCII;
        }

        protected override void ReadFields(TsgBinaryReader reader)
        {
            preambleDef = reader.ReadByte();
            postambleDef = reader.ReadByte();
            lineTerm1Def = reader.ReadByte();
            lineTerm2Def = reader.ReadByte();
            endOfPageDef = reader.ReadByte();
            verbose = reader.ReadByte();
            matchString = new byte[reader.ReadInt32(), reader.ReadInt32()];
            for (int x = 0; x < matchString.GetLength(0); x++)
            {
                for (int y = 0; y < matchString.GetLength(1); y++)
                {
                    matchString[x, y] = reader.ReadByte();
                }
            }
            matchEvent = new uint[reader.ReadInt32()];
            for (int x = 0; x < matchEvent.Length; x++)
            {
                matchEvent[x] = reader.ReadUInt32();
            }
        }

        protected override void WriteFields(TsgBinaryWriter writer)
        {
            writer.Write(preambleDef);
            writer.Write(postambleDef);
            writer.Write(lineTerm1Def);
            writer.Write(lineTerm2Def);
            writer.Write(endOfPageDef);
            writer.Write(verbose);
            writer.Write(matchString.GetLength(0));
            writer.Write(matchString.GetLength(1));
            foreach (byte b in matchString)
            {
                writer.Write(b);
            }
            writer.Write(matchEvent.Length);
            foreach (uint matchEventId in matchEvent)
            {
                writer.Write(matchEventId);
            }
        }
    }
}
