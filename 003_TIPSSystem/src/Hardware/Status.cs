/*
 * Holds one snapshot of a print controller's status: its state, encoder rate, encoder mismatch
 * counter, pages printed and maximum pages printed. The same fields can be written and read as
 * binary or as XML, and each reader has to take the fields in the order its writer puts them down.
 * Equality and hashing use every field except the mismatch counter.
 */
using System;

using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

using Tsg.IO;

namespace TIPSSystem.Hardware
{
    public class Status : IBinaryReadWrite, IXmlReadWrite
    {
        private ControllerState m_state;
        private uint m_encoderRate;
        private uint m_encoderMismatchCounter;
        private uint m_pagesPrinted;
        private uint m_maxPagesPrinted;

        public uint EncoderRate
        {
            get { return m_encoderRate; }
            set { m_encoderRate = value; }
        }

        public uint EncoderMismatchCounter
        {
            get { return m_encoderMismatchCounter; }
            set { m_encoderMismatchCounter = value; }
        }
        public ControllerState State
        {
            get { return m_state; }
            set { m_state = value; }
        }

        public uint PagesPrinted
        {
            get { return m_pagesPrinted; }
            set { m_pagesPrinted = value; }
        }

        public uint MaxPagesPrinted
        {
            get { return m_maxPagesPrinted; }
            set { m_maxPagesPrinted = value; }
        }

        public Status()
        {
            Reset();
        }

        public void Reset()
        {
            // A new or reset status reports NotAvailable with all counters at zero.
            m_state = ControllerState.NotAvailable;
            m_encoderRate = 0;
            m_encoderMismatchCounter = 0;
            m_pagesPrinted = 0;
            m_maxPagesPrinted = 0;
        }

        /// <summary>
        /// Requires the exact same runtime type, so an instance of a derived class never equals a
        /// base Status; the mismatch counter is not compared.
        /// </summary>
        public override bool Equals(object obj)
        {
            bool result = false;
            if (obj != null && this.GetType() == obj.GetType())
            {
                Status right = (Status)obj;

                result = m_state == right.m_state &&
                         m_encoderRate == right.EncoderRate &&
                         m_pagesPrinted == right.PagesPrinted &&
                         m_maxPagesPrinted == right.MaxPagesPrinted;
            }
            return result;
        }

        public override int GetHashCode()
        {
            // XORs the same four fields that Equals compares, so equal objects hash equally.
            return m_state.GetHashCode() ^
                   m_encoderRate.GetHashCode() ^
                   m_pagesPrinted.GetHashCode() ^
                   m_maxPagesPrinted.GetHashCode();
        }

        #region IBinaryReadWrite Members
        public void Write(TsgBinaryWriter writer)
        {
            // The state goes out as its enum name in a fixed 64-character field padded with char
            // 0, followed by four 32-bit values; Read depends on this exact order.
            writer.WriteAsciiFixedLength(m_state.ToString(), 64, (char)0, true);
            writer.Write(m_encoderRate);
            writer.Write(m_encoderMismatchCounter);
            writer.Write(m_pagesPrinted);
            writer.Write(m_maxPagesPrinted);
        }

        public void Read(TsgBinaryReader reader)
        {
            // Enum.Parse throws if the stored name is not a ControllerState member.
            m_state = (ControllerState)Enum.Parse(typeof(ControllerState), reader.ReadAscii(64, true));
            m_encoderRate = reader.ReadUInt32();
            m_encoderMismatchCounter = reader.ReadUInt32();
            m_pagesPrinted = reader.ReadUInt32();
            m_maxPagesPrinted = reader.ReadUInt32();
        }
        #endregion
        #region IXmlReadWrite Members
        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Expects the element written by WriteXml and reads its child elements by name; a missing
        /// child makes the indexer return null and the access throw, and a non-numeric value makes
        /// Convert throw.
        /// </summary>
        public void ReadXml(XmlElement cmdElement)
        {
            m_state = (ControllerState)Enum.Parse(typeof(ControllerState), cmdElement["State"].InnerText);
            m_encoderRate = Convert.ToUInt32(cmdElement["EncoderRate"].InnerText);
            m_encoderMismatchCounter = Convert.ToUInt32(cmdElement["EncoderMismatchCounter"].InnerText);
            m_pagesPrinted = Convert.ToUInt32(cmdElement["PagesPrinted"].InnerText);
            m_maxPagesPrinted = Convert.ToUInt32(cmdElement["MaxPagesPrinted"].InnerText);
        }

        /// <summary>
        /// Wraps the five values in a Status element, one child element per field, as ReadXml
        /// expects.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("Status");
            writer.WriteElementString("State", m_state.ToString());
            writer.WriteElementString("EncoderRate", m_encoderRate.ToString());
            writer.WriteElementString("EncoderMismatchCounter", m_encoderMismatchCounter.ToString());
            writer.WriteElementString("PagesPrinted", m_pagesPrinted.ToString());
            writer.WriteElementString("MaxPagesPrinted", m_maxPagesPrinted.ToString());
            writer.WriteEndElement();
        }
        #endregion
    }
}
