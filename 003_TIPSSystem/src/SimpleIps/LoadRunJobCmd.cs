/*
 * Carries a request to load a named job on one line, optionally start printing, and pass static
 * data, and converts it to and from a binary frame and an XML element. Each reader must consume
 * fields in exactly the order its writer emits them. Every assignment to StaticData goes through
 * its setter, so the 8000-character limit also applies when reading and cloning.
 */
using System;
using Tsg.IO;
using System.Xml;

namespace TIPSSystem.SimpleIps
{

    [Serializable]
    public class LoadRunJobCmd : BaseCmd, ISingleLineCommand, ICloneable
    {
        public int LineNumber { get; set; }
        public string JobName { get; set; }
        public bool AutoStartPrint { get; set; }
        public string StaticData 
        {
            get
            {
                return _staticData;
            }
            set
            {
                // Null is accepted and stored as is; only a non-null value longer than 8000
                // characters is rejected, and the old value is kept when that happens.
                if (value != null)
                {
                    if (value.Length > 8000)
                    {
                        throw new ArgumentOutOfRangeException("StaticData string is exceeded the maximum of 8000 bytes.");
                    }
                }
                _staticData = value;    
            }
        }
        private string _staticData = "";

        /// <summary>
        /// Empty constructor for serialization.
        /// </summary>
        public LoadRunJobCmd()
            : base(SimpleIpsCommand.LoadRunJob)
        {
        }

        public LoadRunJobCmd(Guid guid)
            : base(SimpleIpsCommand.LoadRunJob, guid)
        {
        }

        private LoadRunJobCmd(LoadRunJobCmd right)
            : base(right)
        {
            this.LineNumber = right.LineNumber;
            this.JobName = right.JobName;
            this.AutoStartPrint = right.AutoStartPrint;
            this.StaticData = right.StaticData;
        }

        public override void OnWrite(TsgBinaryWriter writer)
        {
            writer.Write(this.LineNumber);
            // JobName always takes exactly 64 ASCII bytes padded with '\0', so OnRead reads a
            // fixed 64 bytes back before the boolean.
            writer.WriteAsciiFixedLength(this.JobName, 64, '\0', true);
            writer.Write(this.AutoStartPrint);
            writer.Write(this.StaticData);
        }

        public override void OnRead(TsgBinaryReader reader)
        {
            this.LineNumber = reader.ReadInt32();
            this.JobName = reader.ReadAscii(64, true);
            this.AutoStartPrint = reader.ReadBoolean();
            this.StaticData = reader.ReadString();
        }

        #region ICloneable Members

        public object Clone()
        {
            LoadRunJobCmd cmd = new LoadRunJobCmd(this);

            return cmd;
        }

        #endregion

        // We need to use WriteElementString to avoid a line feed at the end of each command which
        // causes problems with the messages terminator.
        public override void OnWrite(XmlWriter writer)
        {
            writer.WriteElementString("LineNumber", this.LineNumber.ToString());
            writer.WriteElementString("JobName", this.JobName);
            writer.WriteElementString("AutoStartPrint", this.AutoStartPrint.ToString());

            writer.WriteStartElement("StaticData");
            // StaticData is written unescaped, so it has to be well-formed XML content. OnRead
            // takes it back with InnerXml, which returns the same markup rather than its text.
            writer.WriteRaw(this.StaticData);

            // A full end tag is written even for empty data, so the element always appears as an
            // explicit open and close pair.
            writer.WriteFullEndElement();

        }

        public override void OnRead(XmlElement cmdElement)
        {
            LineNumber = Convert.ToInt32(cmdElement["LineNumber"].InnerXml);
            JobName = cmdElement["JobName"].InnerText;
            AutoStartPrint = Convert.ToBoolean(cmdElement["AutoStartPrint"].InnerXml);
            this.StaticData = cmdElement["StaticData"].InnerXml;
        }
    }
}
