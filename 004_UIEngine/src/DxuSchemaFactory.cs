using System.Xml;

namespace UI_Engine
{
    internal static class DxuSchemaFactory
    {
        /// <summary>
        /// Version 1 documents name their param elements "...Param" (boolParam, enumsParam, ...);
        /// version 2 names them like their values (bool, enums, ...).
        /// </summary>
        internal static DxuSchema GetInstance(XmlNode configurationElement)
        {
            XmlNode paramsNode = XmlUtility.FindNodeByName(configurationElement, "params");
            if (paramsNode != null)
            {
                foreach (XmlNode node in paramsNode.ChildNodes)
                {
                    if (node.NodeType == XmlNodeType.Element && node.Name.EndsWith("Param"))
                    {
                        return new SchemaV1.DxuSchema();
                    }
                }
            }
            return new SchemaV2.DxuSchema();
        }
    }
}
