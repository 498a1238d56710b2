using System;
using System.Xml;
using Tsg.IO;
using System.Xml.Serialization;

namespace TIPSSystem.SimpleIps
{
    [Serializable]
    public class RunJobCmd : BaseCmd, ISingleLineCommand
    {
        public int LineNumber { get; set; }
        public string JobName { get; set; }

        public RunJobCmd()
            : base(SimpleIpsCommand.RunJob)
        {
        }

        public RunJobCmd(Guid guid)
            : base(SimpleIpsCommand.RunJob, guid)
        {
        }


        public override void OnWrite(TsgBinaryWriter writer)
        {
            writer.Write(this.LineNumber);
            // The same fixed 64-byte NUL-padded name field as LoadRunJobCmd, so the binary size of
            // the name never changes.
            writer.WriteAsciiFixedLength(this.JobName, 64, '\0', true);
        }

        public override void OnRead(TsgBinaryReader reader)
        {
            this.LineNumber = reader.ReadInt32();
            this.JobName = reader.ReadAscii(64, true);
        }

        // We need to use WriteElementString to avoid a line feed at the end of each command which
        // causes problems with the messages terminator.
        public override void OnWrite(XmlWriter writer)
        {
            writer.WriteElementString("LineNumber", this.LineNumber.ToString());
            writer.WriteElementString("JobName", this.JobName);
        }

        public override void OnRead(XmlElement cmdElement)
        {
            // Throws if LineNumber is missing or not an integer; JobName is read unescaped, as
            // OnWrite escaped it.
            LineNumber = Convert.ToInt32(cmdElement["LineNumber"].InnerXml);
            JobName = cmdElement["JobName"].InnerText;
        }
    }
}
