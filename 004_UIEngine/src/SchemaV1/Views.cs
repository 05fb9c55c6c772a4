/*
 * Builds the list of views from the configuration's views element, with one View for each "view"
 * child.
 */
using UI_Engine.UI;

namespace UI_Engine.SchemaV1
{
    public class Views : global::UI_Engine.UI.Views
    {
        public Views(global::UI_Engine.Configuration configuration) : base(configuration)
        {
            if (configuration != null)
            {
                var viewsNode = config.ViewNode;
                // A null configuration leaves the list empty. Once a configuration is given, its
                // view node must exist and be named "views", else InvalidXmlException is thrown.
                if (viewsNode != null && string.Equals(viewsNode.Name, "views"))
                {
                    if (viewsNode.HasChildNodes)
                    {
                        foreach (System.Xml.XmlNode nodeInViewNode in viewsNode.ChildNodes)
                        {
                            // Every child must be a "view" element; any other child node, such as
                            // a comment if the document keeps them, throws.
                            if (string.Equals(nodeInViewNode.Name,"view"))
                            {
                                Items.Add(new global::UI_Engine.UI.View(nodeInViewNode, config));
                            }
                            else
                            {
                                throw new InvalidXmlException();
                            }
                        }
                    }
                }
                else
                {
                    throw new InvalidXmlException("Only view can be present inside views");
                }
            }
        }
    }
}
