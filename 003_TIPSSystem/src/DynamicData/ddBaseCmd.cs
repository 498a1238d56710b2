using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using Tsg.IO;

namespace TIPSSystem.DynamicData
{
    /// <summary>
    /// Base of the dynamic-data commands. Frame: 02, MessageID, payload, 03. The payload is every
    /// byte between the ID and the first 03, so it must hold no 03 (numbers travel as ASCII
    /// decimal). Read starts at the 02 and throws ddIncompleteCommandException until the 03 is
    /// there.
    /// </summary>
    public abstract class ddBaseCmd : IddCommand
    {
        private const byte STX = 0x02;
        private const byte ETX = 0x03;

        private ddCommand m_command;

        protected ddBaseCmd(ddCommand command)
        {
            m_command = command;
        }

        [Browsable(false)]
        public byte MessageID { get { return (byte)m_command; } }

        [Browsable(false)]
        public string Name { get { return m_command.ToString(); } }

        [Browsable(false)]
        public object Source { get; set; }

        /// <summary>
        /// The bytes between the ID and the 03; none unless a command carries data.
        /// </summary>
        protected virtual byte[] Payload
        {
            get { return new byte[0]; }
            set { }
        }

        public virtual byte[] BuildMessage()
        {
            List<byte> frame = new List<byte>();
            frame.Add(STX);
            frame.Add(MessageID);
            frame.AddRange(Payload);
            frame.Add(ETX);
            return frame.ToArray();
        }

        public void Write(TsgBinaryWriter writer)
        {
            writer.Write(BuildMessage(), false);
        }

        public void Read(TsgBinaryReader reader)
        {
            if (reader.BytesRemaining < 2)
                throw new ddIncompleteCommandException(MessageID);
            // 02 and the ID, which chose this class.
            reader.ReadBytes(2);
            List<byte> payload = new List<byte>();
            while (true)
            {
                if (reader.BytesRemaining < 1)
                    throw new ddIncompleteCommandException(MessageID);
                byte b = reader.ReadByte();
                if (b == ETX)
                    break;
                payload.Add(b);
            }
            Payload = payload.ToArray();
        }

        /// <summary>
        /// Each byte is prefixed with a space, e.g. " 02 12 03".
        /// </summary>
        public string ToByteString()
        {
            StringBuilder sb = new StringBuilder();
            foreach (byte b in BuildMessage())
            {
                sb.AppendFormat(null, " {0:x2}", b);
            }
            return sb.ToString();
        }
    }
}
