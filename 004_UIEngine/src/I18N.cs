/*
 * Looks up display labels. Resource strings come first, from one ResourceManager shared by all
 * instances; then labels from the XML configuration; then fallback text. The static GetLabel needs
 * only an XML node, while the instance GetLabel also searches the Configuration given to the
 * constructor.
 */
using System;
using System.Xml;
using System.Resources;

namespace UI_Engine
{
    internal class I18N
    {
        #region Constructors

        internal I18N(Configuration config)
        {
            Config = config;
        }
        #endregion

        #region Public Methods
        internal static void RefreshLocale()
        {
            // Replaces the shared manager with one built from the same resource name and assembly.
            rm = new ResourceManager("UI_Engine.Properties.XmlResources", System.Reflection.Assembly.GetExecutingAssembly());
        }

        public static string getLabelFromResources(string id)
        {
            try
            {
                // Only the text after the first '$' is looked up, so "page$title" is read as
                // "title".
                if (id.Contains("$"))
                {
                    id = id.Substring(id.IndexOf('$')+1);
                }
                // ResourceManager.GetString gives null for a missing name. Any exception, such as
                // from a null id, also ends in null, which callers treat as not found.
                return rm.GetString(id);
            }
            catch (Exception)
            {
                return null;
            }
        }

        // Get a useful, internationalized label name
        public static string GetLabel(XmlNode xmlNode)
        {
            // The order of preference is the resource string for the id attribute, then the label
            // attribute, then the raw id attribute. The result is "<UNKNOWN>" when none exists or
            // the node is null.
            if (xmlNode != null && xmlNode.Attributes != null)
            {
                XmlAttribute idAttr = xmlNode.Attributes["id"];
                string Label = idAttr != null ? getLabelFromResources(idAttr.Value) : null;
                if (Label != null)
                {
                    return Label;
                }

                XmlAttribute arg = xmlNode.Attributes["label"];
                if (arg != null)
                {
                    return arg.Value;
                }

                arg = xmlNode.Attributes["id"];
                if (arg != null)
                {
                    return arg.Value;
                }
            }

            return "<UNKNOWN>";
        }

        // Get a useful, internationalized label name
        public string GetLabel(string id, string defaultLabel)
        {

            if(id != null)
            {
                string Label = getLabelFromResources(id);
                if(Label != null)
                {
                    return Label;
                }
            }
            // Second choice: a non-blank label on the parameter registered under this id.
            if (id != null && Config.Params.ContainsKey(id))
            {
                string label = Config.Params[id].Label;
                if(!string.IsNullOrWhiteSpace(label))
                {
                    return label;
                }
            }

            // Third choice: a non-blank label attribute on the XML node indexed under this id.
            if (id != null && Config.Ids.ContainsKey(id))
            {
                var node = Config.Ids[id];
                if (node != null && node.Attributes != null)
                {
                    XmlAttribute arg = node.Attributes["label"];
                    if (arg != null && !string.IsNullOrWhiteSpace(arg.Value))
                    {
                        return arg.Value;
                    }
                }
            }

            // As a last resort, id "x" with nothing found and a blank default gives "x", and a
            // null id with a blank default gives null.
            if(string.IsNullOrWhiteSpace(defaultLabel))
            {
                return id;
            }
            return defaultLabel;
        }
        #endregion

        private readonly Configuration Config;
        private static ResourceManager rm = new ResourceManager("UI_Engine.Properties.XmlResources", System.Reflection.Assembly.GetExecutingAssembly());
    }
}
