using System;
using System.Xml;
using Tsg.IO;

namespace V4Communications
{
    /// <summary>
    /// One pen's part of the imager status. GoodNozzles is 300 when every nozzle works.
    /// InkLevelLow and InkLevelEmpty may also be set by the host, which tracks ink use itself.
    /// </summary>
    public class PenStatus : IBinaryReadWrite, IXmlReadWrite
    {
        public bool TestStatusOK;
        public uint GoodNozzles;
        public bool DriverNotResponding;
        public bool InkLevelLow;
        public bool InkLevelEmpty;
        public ulong PixelsPrinted;

        internal PenStatus Clone()
        {
            return (PenStatus)MemberwiseClone();
        }

        #region IBinaryReadWrite Members
        public void Read(TsgBinaryReader reader)
        {
            TestStatusOK = reader.ReadBoolean();
            GoodNozzles = reader.ReadUInt32();
            DriverNotResponding = reader.ReadBoolean();
            InkLevelLow = reader.ReadBoolean();
            InkLevelEmpty = reader.ReadBoolean();
            PixelsPrinted = reader.ReadUInt64();
        }

        public void Write(TsgBinaryWriter writer)
        {
            writer.Write(TestStatusOK);
            writer.Write(GoodNozzles);
            writer.Write(DriverNotResponding);
            writer.Write(InkLevelLow);
            writer.Write(InkLevelEmpty);
            writer.Write(PixelsPrinted);
        }
        #endregion

        #region IXmlReadWrite Members
        public void ReadXml(XmlElement element)
        {
            TestStatusOK = Convert.ToBoolean(element["TestStatusOK"].InnerText);
            GoodNozzles = Convert.ToUInt32(element["GoodNozzles"].InnerText);
            DriverNotResponding = Convert.ToBoolean(element["DriverNotResponding"].InnerText);
            InkLevelLow = Convert.ToBoolean(element["InkLevelLow"].InnerText);
            InkLevelEmpty = Convert.ToBoolean(element["InkLevelEmpty"].InnerText);
            PixelsPrinted = Convert.ToUInt64(element["PixelsPrinted"].InnerText);
        }

        public void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("PenStatus");
            writer.WriteElementString("TestStatusOK", TestStatusOK.ToString());
            writer.WriteElementString("GoodNozzles", GoodNozzles.ToString());
            writer.WriteElementString("DriverNotResponding", DriverNotResponding.ToString());
            writer.WriteElementString("InkLevelLow", InkLevelLow.ToString());
            writer.WriteElementString("InkLevelEmpty", InkLevelEmpty.ToString());
            writer.WriteElementString("PixelsPrinted", PixelsPrinted.ToString());
            writer.WriteEndElement();
        }
        #endregion
    }
}
