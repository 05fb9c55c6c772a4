/*
 * Builds the view set for a SchemaV2 configuration, first wrapping any other configuration in one.
 * Under a root element named views, each page child is stored in the configuration's pages by its
 * id attribute, and each view child becomes a View in Items. Other children are skipped.
 */
using System.Xml;
using UI_Engine.UI;

namespace UI_Engine.SchemaV2
{
    public class Views : UI_Engine.UI.Views
    {
        internal Configuration configv2;
        public Views(UI_Engine.Configuration configuration) : base(configuration)
        {
            var config = configuration as Configuration;
            if (config == null)
                config = new Configuration(configuration);

            configv2 = config;

            if (configuration != null)
            {
                var view = configv2.ViewNode;

                if (view != null && string.Equals(view.Name, "views"))
                {
                    if (view.HasChildNodes)
                        foreach (XmlNode node in view.ChildNodes)
                        {
                            if (string.Equals(node.Name, "page"))
                                configv2.pages.Add(node.Attributes["id"].Value, new Page(node, configv2));
                            else if (string.Equals(node.Name, "view"))
                                this.Items.Add(new UI_Engine.UI.View(node, configv2));
                        }
                }
                else
                {
                    // Any other root, or none, is only reported on the console.
                    System.Console.WriteLine($"Found node with name {view?.Name}");
                }
            }

        }
    }
}
