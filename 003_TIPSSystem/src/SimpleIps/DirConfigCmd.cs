/*
 * Carries the vertical resolution to the director as a single text value: one 64-byte ASCII field
 * in binary, and one VerticalResolution element in XML. The string is stored exactly as received,
 * with no check against the documented values.
 */
using System;
using System.Xml;
using Tsg.IO;

namespace TIPSSystem.SimpleIps
{
    /// <summary>
    /// DirConfig command: sets the director's vertical resolution, "300_DPI" or "600_DPI".
    /// </summary>
    [Serializable]
    public class DirConfigCmd : BaseCmd, IToDirector
    {
        public string VerticalResolution { get; set; }

        public DirConfigCmd()
            : this(Guid.NewGuid())
        {
        }

        public DirConfigCmd(Guid guid)
            : base(SimpleIpsCommand.DirConfig, guid)
        {
            // Starts empty rather than null, so a new command that is written before a value is
            // set still passes a string to both writers.
            this.VerticalResolution = "";
        }

        public override void OnWrite(TsgBinaryWriter writer)
        {
            writer.WriteAsciiFixedLength(this.VerticalResolution, 64, '\0', true);
        }

        public override void OnRead(TsgBinaryReader reader)
        {
            this.VerticalResolution = reader.ReadAscii(64, true);
        }

        public override void OnWrite(XmlWriter writer)
        {
            writer.WriteElementString("VerticalResolution", this.VerticalResolution);
        }

        public override void OnRead(XmlElement cmdElement)
        {
            // A missing VerticalResolution element makes the indexer return null, and this line
            // then throws NullReferenceException.
            this.VerticalResolution = cmdElement["VerticalResolution"].InnerText;
        }
    }
}
