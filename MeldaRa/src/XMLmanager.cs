using System.Text;
using System.Xml;

namespace MeldaRa
{
    /// <summary>
    /// Reads values out of a config or settings document held as a string, and writes such a
    /// document to a file, UTF-8 encoded, one element at a time.
    /// </summary>
    public class XMLmanager
    {
        private XmlWriter m_writer = null;

        /// <summary>
        /// Text of the first element named tag anywhere in the document; "" when there is none.
        /// </summary>
        public static string GetElementByName(string xml, string tag)
        {
            XmlNodeList nodes = Parse(xml).GetElementsByTagName(tag);
            return nodes.Count > 0 ? nodes[0].InnerText : "";
        }

        /// <summary>
        /// Text of the first child named child of the first element named parent; "" when either
        /// is missing.
        /// </summary>
        public static string GetChildElementByName(string xml, string child, string parent)
        {
            XmlNodeList parents = Parse(xml).GetElementsByTagName(parent);
            if (parents.Count == 0 || parents[0][child] == null)
            {
                return "";
            }
            return parents[0][child].InnerText;
        }

        /// <summary>
        /// The nodes at xpath, a path from the document such as "Configuration/Settings".
        /// </summary>
        public static XmlNodeList GetElementsByXPath(string xml, string xpath)
        {
            return Parse(xml).SelectNodes(xpath);
        }

        private static XmlDocument Parse(string xml)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);
            return doc;
        }

        /// <summary>
        /// Creates or overwrites the file and opens the root element; EndFileDoc closes both.
        /// </summary>
        public void StartFileDoc(string path, string comment, string rootName)
        {
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            settings.Encoding = new UTF8Encoding(false);
            m_writer = XmlWriter.Create(path, settings);
            m_writer.WriteStartDocument();
            m_writer.WriteComment(comment);
            m_writer.WriteStartElement(rootName);
        }

        public void WriteStartElement(string prefix, string localName, string ns)
        {
            m_writer.WriteStartElement(prefix, localName, ns);
        }

        /// <summary>
        /// A null value writes an empty element.
        /// </summary>
        public void WriteElement(string name, string value)
        {
            m_writer.WriteElementString(name, value);
        }

        public void WriteAttributeString(string prefix, string localName, string ns, string value)
        {
            m_writer.WriteAttributeString(prefix, localName, ns, value);
        }

        public void WriteEndElement()
        {
            m_writer.WriteEndElement();
        }

        public void EndFileDoc()
        {
            m_writer.WriteEndElement();
            m_writer.WriteEndDocument();
            m_writer.Close();
            m_writer = null;
        }
    }
}
