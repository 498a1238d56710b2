/*
 * Serializes an acknowledgement in the two forms BaseCmd frames. In the binary form, the body is
 * the acknowledged GUID's bytes followed by a fixed 64-byte ASCII name field padded with '\0'. In
 * the XML form, only the name travels. Each OnRead must consume exactly what the matching OnWrite
 * produced, in the same order.
 */
using System;
using System.Xml;
using Tsg.IO;

namespace TIPSSystem.SimpleIps
{
    /// <summary>
    /// Acknowledges a received command, naming it and (in binary form) carrying its GUID.
    /// </summary>
    [Serializable]
    public class AckCmd : BaseCmd
    {
        public Guid AcknowledgedGuid { get; set; }
        public string AcknowledgedName { get; set; }

        public AckCmd()
            : base(SimpleIpsCommand.Ack)
        {
        }

        public AckCmd(Guid guid)
            : base(SimpleIpsCommand.Ack, guid)
        {
        }

        /// <summary>
        /// Only this overload sets the acknowledged fields; the other two leave them for OnRead or
        /// the setters.
        /// </summary>
        public AckCmd(Guid guid, Guid acknowledgedGuid, string acknowledgedName)
            : base(SimpleIpsCommand.Ack, guid)
        {
            this.AcknowledgedGuid = acknowledgedGuid;
            this.AcknowledgedName = acknowledgedName;
        }

        public override void OnWrite(TsgBinaryWriter writer)
        {
            // The GUID must stay ahead of the name, because OnRead takes the GUID first and then
            // reads 64 bytes for the name.
            writer.Write(this.AcknowledgedGuid.ToByteArray());
            writer.WriteAsciiFixedLength(this.AcknowledgedName, 64, '\0', true);
        }

        public override void OnRead(TsgBinaryReader reader)
        {
            this.AcknowledgedGuid = reader.ReadGuid();
            this.AcknowledgedName = reader.ReadAscii(64, true);
        }

        // The XML form carries no GUIDs; the name alone tells which command is acknowledged.
        public override void OnWrite(XmlWriter writer)
        {
            writer.WriteElementString("AcknowledgedName", this.AcknowledgedName);
        }

        public override void OnRead(XmlElement cmdElement)
        {
            // The indexer returns null when the element has no AcknowledgedName child, so such
            // input throws NullReferenceException here.
            this.AcknowledgedName = cmdElement["AcknowledgedName"].InnerText;
        }
    }
}
