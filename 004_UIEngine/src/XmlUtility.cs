using System.Xml;

namespace UI_Engine
{
    internal static class XmlUtility
    {
        /// <summary>
        /// Loads the configuration element of the document with the schema its params show.
        /// </summary>
        internal static Configuration parseXML(string xml)
        {
            XmlDocument doc = new XmlDocument();
            // No resolver, so external entities and DTD references are not fetched.
            doc.XmlResolver = null;
            doc.LoadXml(xml);
            XmlNode configNode = getMainNode(doc);
            if (configNode == null)
            {
                throw new InvalidXmlException("No configuration element");
            }
            return DxuSchemaFactory.GetInstance(configNode).GetConfiguration(doc, configNode);
        }

        internal static XmlNode getMainNode(XmlDocument doc)
        {
            foreach (XmlNode node in doc.ChildNodes)
            {
                if (node.NodeType == XmlNodeType.Element && string.Equals(node.Name, "configuration"))
                {
                    return node;
                }
            }
            return null;
        }

        /// <summary>
        /// The first element of that name below the node, depth first.
        /// </summary>
        internal static XmlNode FindNodeByName(XmlNode node, string name)
        {
            foreach (XmlNode child in node.ChildNodes)
            {
                if (child.NodeType == XmlNodeType.Element && string.Equals(child.Name, name))
                {
                    return child;
                }
                XmlNode found = FindNodeByName(child, name);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        /// <summary>
        /// Null when the text is not a well-formed document.
        /// </summary>
        internal static XmlDocument StringToXmlDoc(string xml)
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.LoadXml(xml);
                return doc;
            }
            catch (XmlException)
            {
                return null;
            }
        }

        internal static string DocToXmlString(XmlDocument doc)
        {
            return doc.OuterXml;
        }

        internal static XmlDocument Clone(XmlDocument doc)
        {
            return (XmlDocument)doc.Clone();
        }
    }
}
