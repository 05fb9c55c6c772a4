/*
 * A tab control with tabs on the left, holding one SchemaV1.Page per child node named page; other
 * nodes are ignored. Revision, reset and undo fan out to every tab that is ITrackable. Revision
 * stops at the first tab that reports true.
 */
using System.Windows.Controls;
using System.Xml;
using UI_Engine.SchemaV1;

namespace UI_Engine.UI
{
    class Pages : TabControl, ITrackable
    {
        private readonly Configuration Config;

        private Pages()
        {
            TabStripPlacement = Dock.Left;

            ContextMenu = null;

            Margin = new System.Windows.Thickness(AppConsts.GROUP_MARGIN);
            Padding = new System.Windows.Thickness(AppConsts.GROUP_PADDING);
        }
        /// <summary>
        /// Config is set before any page is built, since each page receives it.
        /// </summary>
        public Pages(XmlNodeList pageNodes, Configuration config)
            : this()
        {
            Config = config;
            if (pageNodes != null && pageNodes.Count > 0)
            {
                foreach (XmlNode node in pageNodes)
                {
                    // The name comparison is exact and case-sensitive, so only nodes named exactly
                    // page become tabs.
                    if (string.Equals(node.Name, "page"))
                    {
                    Items.Add(new SchemaV1.Page(node, Config));
                    }
                }
            }
        }

        #region ITrackable

        public bool IsRevised
        {
            get
            {
                if (Items != null && Items.Count > 0)
                {
                    foreach (var item in Items)
                    {
                        var element = item as ITrackable;
                        if (element != null && element.IsRevised)
                        {
                            return true;
                        }
                    }
                }

                return false;
            }
        }

        public void ResetValue()
        {
            if (Items != null && Items.Count > 0)
            {
                foreach (var item in Items)
                {
                    var element = item as ITrackable;
                    if (element != null)
                    {
                        element.ResetValue();
                    }
                }
            }
        }

        public void UndoChanges()
        {
            if (Items != null && Items.Count > 0)
            {
                foreach (var item in Items)
                {
                    var element = item as ITrackable;
                    if (element != null)
                    {
                        element.UndoChanges();
                    }
                }
            }
        }

        #endregion
    }
}
