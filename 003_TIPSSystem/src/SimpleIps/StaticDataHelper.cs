/*
 * Turns a string of sibling XML elements into a name-to-text dictionary. Parse wraps the input in
 * a root element, so several top-level elements are accepted, and it maps each child's name to its
 * trimmed inner text: "<a> 1 </a><b>x</b>" gives a→"1" and b→"x". Malformed XML or a repeated
 * element name throws, which TryParse turns into false with an empty dictionary.
 */
using System;
using System.Collections.Generic;

using System.Xml;

namespace TIPSSystem.SimpleIps
{
    public class StaticDataHelper
    {
        public static Dictionary<string, string> Parse(string s)
        {
            Dictionary<string, string> dict = new Dictionary<string, string>();

            XmlDocument doc = new XmlDocument();
            doc.AppendChild(doc.CreateElement("root"));
            XmlDocumentFragment xfrag = doc.CreateDocumentFragment();
            xfrag.InnerXml = s;
            doc.DocumentElement.AppendChild(xfrag);

            foreach (XmlNode node in doc.DocumentElement.ChildNodes)
            {
                dict.Add(node.Name, node.InnerText.Trim());
            }
            return dict;
        }

        public static bool TryParse(string s, out Dictionary<string, string> dict)
        {
            dict = new Dictionary<string, string>();
            bool ret = true;
            try
            {
                dict = Parse(s);
            }
            catch (Exception)
            {
                ret = false;
            }
            return ret;
        }
    }
}
