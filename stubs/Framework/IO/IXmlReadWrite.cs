// Stand-in for the maker's framework (Tsg.IO), which cannot be had: written from its callers.
using System.Xml;

namespace Tsg.IO
{
    /// <summary>
    /// An object that reads itself from an element and writes itself as XML.
    /// </summary>
    public interface IXmlReadWrite
    {
        void ReadXml(XmlElement element);
        void WriteXml(XmlWriter writer);
    }
}
