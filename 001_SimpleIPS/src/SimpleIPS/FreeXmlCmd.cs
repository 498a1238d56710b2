/*
 * Carries a raw XML command that the user types, or the path of an .xml file, and sends it without
 * any message class around it. XML serialization passes the text or the file's contents straight
 * through. BuildMessage gives the ASCII bytes of the string, and the binary reader and writer
 * throw NotSupportedException.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using TIPSSystem.SimpleIps;
using TIPSSystem.SimpleIps.MessageClasses;
using Tsg.IO;

namespace SimpleIPS
{
    public class FreeXmlCmd : ISimpleIpsCommand, IBinaryReadWrite, IXmlSerializable, IToDirector
    {
        public string XmlCommand { get; set; }
        #region IXmlSerializable Members

        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(System.Xml.XmlReader reader)
        {
            this.XmlCommand = reader.ReadOuterXml();
        }

        public void WriteXml(System.Xml.XmlWriter writer)
        {
            // A value ending in .xml that names an existing file is replaced by that file's text,
            // read as code page 1252. Any other value, including a path to a missing file, is
            // written unchanged.
            if (XmlCommand.EndsWith(".xml", StringComparison.OrdinalIgnoreCase) && File.Exists(XmlCommand))
            {
                string text = File.ReadAllText(XmlCommand, Encoding.GetEncoding(1252));
                writer.WriteRaw(text);
            }
            else
                writer.WriteRaw(this.XmlCommand);
        }

        #endregion

        #region IBinaryReadWrite Members

        public void Write(Tsg.IO.TsgBinaryWriter writer)
        {
            throw new NotSupportedException();
        }

        public void Read(Tsg.IO.TsgBinaryReader reader)
        {
            throw new NotSupportedException();
        }

        #endregion

        #region ISimpleIpsCommand Members

        /// <summary>
        /// Browsable(false) hides these from a PropertyGrid, so XmlCommand is the only property a
        /// user edits.
        /// </summary>
        [Browsable(false)]
        public byte MessageID { get { return 255; } }

        [Browsable(false)]
        public Guid Guid { get { return Guid.Empty; } }

        [Browsable(false)]
        public string Name { get { return "Free XML"; } }

        [Browsable(false)]
        public IPEndPoint Source { get; set; }

        public byte[] BuildMessage()
        {
            // Encodes the string itself and not a referenced file; ASCII turns characters above
            // 127 into '?'.
            return ASCIIEncoding.ASCII.GetBytes(this.XmlCommand);
        }
        #endregion
    }
}
