using System.Xml;
using System;
using Tsg.IO;

namespace TIPSSystem.SimpleIps
{

    [Serializable]
    public class StopJobCmd : BaseCmd, ISingleLineCommand
    {
        public int LineNumber { get; set; }


        #region Constructors


        public StopJobCmd()
            : base(SimpleIpsCommand.StopJob)
        {
        }

        public StopJobCmd(Guid guid)
            : base(SimpleIpsCommand.StopJob, guid)
        {
        }

        #endregion

        public override void OnWrite(TsgBinaryWriter writer)
        {
            // Binary layout is one Int32 line number, read back in the same order by OnRead.
            writer.Write(this.LineNumber);
        }

        public override void OnRead(TsgBinaryReader reader)
        {
            this.LineNumber = reader.ReadInt32();
        }

        // We need to use WriteElementString to avoid a line feed at the end of each command which
        // causes problems with the messages terminator.
        public override void OnWrite(XmlWriter writer)
        {
            writer.WriteElementString("LineNumber", this.LineNumber.ToString());
        }

        public override void OnRead(XmlElement cmdElement)
        {
            // Throws if the LineNumber element is missing or not an integer.
            LineNumber = Convert.ToInt32(cmdElement["LineNumber"].InnerXml);
        }
    }
}
