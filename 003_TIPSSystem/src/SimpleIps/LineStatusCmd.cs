using Tsg.IO;
using System;
using System.Xml.Serialization;
using System.Xml;

namespace TIPSSystem.SimpleIps
{
    /// <summary>
    /// LineStatus command (SIMPLE IPS command 16)
    /// </summary>
    [Serializable]
    public class LineStatusCmd : BaseCmd, ISimpleIpsCommand, IBinaryReadWrite, IXmlSerializable, IToDirector
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public LineStatusCmd() : base(SimpleIpsCommand.LineStatus) { }


        /// <summary>
        /// Constructor
        /// </summary>
        public LineStatusCmd(Guid guid) : base(SimpleIpsCommand.LineStatus, guid) { }

        /// <summary>
        /// Called to write out the information for this message type
        /// </summary>
        /// <param name="writer">The binary-based buffer</param>
        public override void OnWrite(TsgBinaryWriter writer) {}

        /// <summary>
        /// Called to read in the information for this message type
        /// </summary>
        /// <param name="reader">The binary-based buffer</param>
        public override void OnRead(TsgBinaryReader reader) {}

        /// <summary>
        /// Writes the xml structure
        /// </summary>
        /// <param name="writer">Xml writer</param>
        public override void OnWrite(System.Xml.XmlWriter writer)
        {
        }

        /// <summary>
        /// Reads the command's structure from the xml element
        /// </summary>
        /// <param name="cmdElement">Xml Element</param>
        public override void OnRead(System.Xml.XmlElement cmdElement)
        {

        }

    }
}
