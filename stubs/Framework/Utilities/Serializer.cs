// Stand-in for the maker's framework (Tsg.Utilities), which cannot be had: written from its callers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Xml;

namespace Tsg.Utilities
{
    /// <summary>
    /// Reads and writes an XML document of named keys and sections under a root element. A key
    /// is a child element holding its value as text; a section is a child element holding keys
    /// and sections; a collection is a section holding one item element per object. Values are
    /// written invariantly and parsed invariantly; integral types accept any whole number text
    /// (such as a double written for a uint). In write mode every BeginSection adds a new
    /// element; in read mode it enters the first one of that name (an empty one when missing).
    /// </summary>
    public class Serializer
    {
        private const string TYPE_KEY = "_type";

        private XmlDocument m_document;
        private XmlElement m_current;
        private Stack<XmlElement> m_sections;
        private bool m_write;
        private string m_fileName;
        private Stream m_stream;

        /// <summary>
        /// Starts an empty document that Save writes to fileName.
        /// </summary>
        public Serializer(string fileName, string rootTag)
            : this(fileName, rootTag, true)
        {
        }

        /// <summary>
        /// With write false the file is read; a missing file reads as an empty document. With
        /// write true an empty document is started.
        /// </summary>
        public Serializer(string fileName, string rootTag, bool write)
        {
            m_fileName = fileName;
            Stream stream = null;
            if (!write && File.Exists(fileName))
            {
                stream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read);
            }
            try
            {
                Open(stream, rootTag, write);
            }
            finally
            {
                if (stream != null)
                {
                    stream.Close();
                }
            }
        }

        /// <summary>
        /// Reads the document from the stream (write false), or starts an empty one that Save
        /// writes to the stream (write true).
        /// </summary>
        public Serializer(Stream stream, string rootTag, bool write)
        {
            m_stream = stream;
            Open(write ? null : stream, rootTag, write);
        }

        private void Open(Stream source, string rootTag, bool write)
        {
            m_write = write;
            m_sections = new Stack<XmlElement>();
            m_document = new XmlDocument();
            if (source != null)
            {
                m_document.Load(source);
            }
            if (m_document.DocumentElement == null)
            {
                m_document.AppendChild(m_document.CreateElement(rootTag));
            }
            m_current = m_document.DocumentElement;
        }

        public void Save()
        {
            if (m_fileName != null)
            {
                using (FileStream stream = new FileStream(m_fileName, FileMode.Create, FileAccess.Write))
                {
                    m_document.Save(stream);
                }
            }
            else
            {
                m_document.Save(m_stream);
            }
        }

        #region Sections

        public void BeginSection(string name)
        {
            XmlElement section = m_write ? null : Child(m_current, name);
            if (section == null)
            {
                section = m_document.CreateElement(name);
                if (m_write)
                {
                    m_current.AppendChild(section);
                }
            }
            Enter(section);
        }

        public void EndSection()
        {
            m_current = m_sections.Pop();
        }

        public bool IsSectionExists(string name)
        {
            return Child(m_current, name) != null;
        }

        private void Enter(XmlElement element)
        {
            m_sections.Push(m_current);
            m_current = element;
        }

        private static XmlElement Child(XmlElement parent, string name)
        {
            foreach (XmlNode node in parent.ChildNodes)
            {
                if (node.NodeType == XmlNodeType.Element && node.Name == name)
                {
                    return (XmlElement)node;
                }
            }
            return null;
        }

        #endregion

        #region Reading

        /// <summary>
        /// The key's text, or null when the key is missing.
        /// </summary>
        public string GetValue(string name)
        {
            XmlElement key = Child(m_current, name);
            return key == null ? null : key.InnerText;
        }

        public T Read<T>(string name, T defaultValue)
        {
            return (T)Read(name, defaultValue, typeof(T));
        }

        /// <summary>
        /// The key's value as type (an enum by name), or defaultValue when the key is missing.
        /// </summary>
        public object Read(string name, object defaultValue, Type type)
        {
            string text = GetValue(name);
            return text == null ? defaultValue : Parse(text, type);
        }

        public string Read(string name, string defaultValue)
        {
            return Read<string>(name, defaultValue);
        }

        public bool Read(string name, bool defaultValue)
        {
            return Read<bool>(name, defaultValue);
        }

        public int Read(string name, int defaultValue)
        {
            return Read<int>(name, defaultValue);
        }

        public uint Read(string name, uint defaultValue)
        {
            return Read<uint>(name, defaultValue);
        }

        public byte Read(string name, byte defaultValue)
        {
            return Read<byte>(name, defaultValue);
        }

        public double Read(string name, double defaultValue)
        {
            return Read<double>(name, defaultValue);
        }

        public DateTime Read(string name, DateTime defaultValue)
        {
            return Read<DateTime>(name, defaultValue);
        }

        public Guid Read(string name, Guid defaultValue)
        {
            return Read<Guid>(name, defaultValue);
        }

        /// <summary>
        /// Builds one object per item of the collection (of itemType, or of the type named by the
        /// item's _type key, looked up in every loaded assembly) and loads it from the item.
        /// A missing collection gives an empty list.
        /// </summary>
        public ArrayList ReadCollection(string collectionName, string itemName, Type itemType)
        {
            ArrayList items = new ArrayList();
            XmlElement collection = Child(m_current, collectionName);
            if (collection == null)
            {
                return items;
            }
            foreach (XmlNode node in collection.ChildNodes)
            {
                if (node.NodeType != XmlNodeType.Element || node.Name != itemName)
                {
                    continue;
                }
                Enter((XmlElement)node);
                try
                {
                    Type type = itemType ?? FindType(GetValue(TYPE_KEY));
                    ISerializer item = (ISerializer)Activator.CreateInstance(type, true);
                    item.Load(this);
                    items.Add(item);
                }
                finally
                {
                    EndSection();
                }
            }
            return items;
        }

        public void ReadObject(string name, ISerializer obj)
        {
            BeginSection(name);
            try
            {
                obj.Load(this);
            }
            finally
            {
                EndSection();
            }
        }

        private static Type FindType(string typeName)
        {
            if (typeName == null)
            {
                throw new XmlException("Item without " + TYPE_KEY);
            }
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type type = assembly.GetType(typeName);
                if (type != null)
                {
                    return type;
                }
            }
            throw new TypeLoadException("Unknown type " + typeName);
        }

        private static object Parse(string text, Type type)
        {
            CultureInfo invariant = CultureInfo.InvariantCulture;
            if (type == typeof(string) || type == typeof(object))
            {
                return text;
            }
            if (type.IsEnum)
            {
                return Enum.IsDefined(type, text) ? Enum.Parse(type, text) : Enum.Parse(type, text, true);
            }
            if (type == typeof(bool))
            {
                return text == "1" || (text != "0" && bool.Parse(text));
            }
            if (type == typeof(Guid))
            {
                return new Guid(text);
            }
            if (type == typeof(DateTime))
            {
                return DateTime.Parse(text, invariant, DateTimeStyles.RoundtripKind);
            }
            if (type == typeof(double) || type == typeof(float))
            {
                return Convert.ChangeType(double.Parse(text, NumberStyles.Float, invariant), type, invariant);
            }
            return Convert.ChangeType(decimal.Parse(text, NumberStyles.Float, invariant), type, invariant);
        }

        #endregion

        #region Writing

        public void Write(string name, string value)
        {
            XmlElement key = Child(m_current, name);
            if (key == null)
            {
                key = m_document.CreateElement(name);
                m_current.AppendChild(key);
            }
            key.InnerText = value ?? string.Empty;
        }

        public void Write(string name, bool value)
        {
            Write(name, value.ToString());
        }

        public void Write(string name, int value)
        {
            Write(name, value.ToString(CultureInfo.InvariantCulture));
        }

        public void Write(string name, uint value)
        {
            Write(name, value.ToString(CultureInfo.InvariantCulture));
        }

        public void Write(string name, byte value)
        {
            Write(name, value.ToString(CultureInfo.InvariantCulture));
        }

        public void Write(string name, double value)
        {
            Write(name, value.ToString("R", CultureInfo.InvariantCulture));
        }

        public void Write(string name, DateTime value)
        {
            Write(name, value.ToString("o", CultureInfo.InvariantCulture));
        }

        public void Write(string name, Guid value)
        {
            Write(name, value.ToString());
        }

        /// <summary>
        /// Writes a collection section with one item section per object, each holding what the
        /// object's Save writes.
        /// </summary>
        public void WriteCollection(string collectionName, string itemName, IEnumerator items)
        {
            BeginSection(collectionName);
            while (items.MoveNext())
            {
                WriteObject(itemName, (ISerializer)items.Current);
            }
            EndSection();
        }

        public void WriteObject(string name, ISerializer obj)
        {
            BeginSection(name);
            obj.Save(this);
            EndSection();
        }

        #endregion
    }
}
