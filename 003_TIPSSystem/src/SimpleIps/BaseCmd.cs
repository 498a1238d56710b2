using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using Tsg.IO;

namespace TIPSSystem.SimpleIps
{
    /// <summary>
    /// Base of all Simple IPS commands. Binary form: [2][ID][GUID][body], where Read/Write handle
    /// the body only. XML form: &lt;Name&gt;body&lt;/Name&gt;, no attributes and no GUID.
    /// </summary>
    [Serializable]
    public abstract class BaseCmd : ISimpleIpsCommand
    {
        private const byte ProtocolId = 2;

        private SimpleIpsCommand m_command;
        private Guid m_guid;

        protected BaseCmd(SimpleIpsCommand command)
            : this(command, Guid.NewGuid())
        {
        }

        protected BaseCmd(SimpleIpsCommand command, Guid guid)
        {
            m_command = command;
            m_guid = guid;
        }

        protected BaseCmd(BaseCmd right)
        {
            m_command = right.m_command;
            m_guid = right.m_guid;
            Source = right.Source;
        }

        [Browsable(false)]
        public byte MessageID { get { return (byte)m_command; } }

        [Browsable(false)]
        public Guid Guid { get { return m_guid; } }

        /// <summary>
        /// The command name, which is also the XML root element name.
        /// </summary>
        [Browsable(false)]
        public string Name { get { return m_command.ToString(); } }

        [Browsable(false)]
        public IPEndPoint Source { get; set; }

        public abstract void OnWrite(TsgBinaryWriter writer);

        public abstract void OnRead(TsgBinaryReader reader);

        public abstract void OnWrite(XmlWriter writer);

        public abstract void OnRead(XmlElement cmdElement);

        /// <summary>
        /// Builds the binary message as IpsProxy reads it: protocol byte 2, ID, GUID, body.
        /// </summary>
        public byte[] BuildMessage()
        {
            using (MemoryStream stream = new MemoryStream())
            {
                TsgBinaryWriter writer = new TsgBinaryWriter(stream, false);
                writer.Write(ProtocolId);
                writer.Write(MessageID);
                writer.Write(m_guid.ToByteArray());
                Write(writer);
                writer.Flush();
                return stream.ToArray();
            }
        }

        public void Write(TsgBinaryWriter writer)
        {
            OnWrite(writer);
        }

        public void Read(TsgBinaryReader reader)
        {
            OnRead(reader);
        }

        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Consumes the whole command element and hands it to OnRead.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            reader.MoveToContent();
            XmlElement cmdElement = (XmlElement)new XmlDocument().ReadNode(reader);
            OnRead(cmdElement);
        }

        /// <summary>
        /// Writes the root with a full end tag, since the message parser finds the end of a
        /// message by its end tag.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement(Name);
            OnWrite(writer);
            writer.WriteFullEndElement();
        }

        /// <summary>
        /// The command's XML in code page 1252, with no declaration and no indenting.
        /// </summary>
        public static byte[] SerializeToBytes(IXmlSerializable command)
        {
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Encoding = Encoding.GetEncoding(1252);
            settings.OmitXmlDeclaration = true;
            settings.ConformanceLevel = ConformanceLevel.Fragment;

            using (MemoryStream stream = new MemoryStream())
            {
                using (XmlWriter writer = XmlWriter.Create(stream, settings))
                {
                    command.WriteXml(writer);
                }
                return stream.ToArray();
            }
        }

        public static string SerializeToString(IXmlSerializable command)
        {
            return Encoding.GetEncoding(1252).GetString(SerializeToBytes(command));
        }
    }
}
