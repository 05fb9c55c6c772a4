/*
 * A tab control that lists the schema node elements as tabs along its left edge, each tab holding
 * a Nodes panel built from that element's children. Revision checks, reset and undo pass from the
 * control to each trackable tab, and from each tab to the trackable that Search.TrackableInUI
 * finds for its panel.
 */
using System;
using System.Linq;
using System.Xml;
using System.Windows.Controls;
using UI_Engine.UI;
using UI_Engine.CustomControls;

namespace UI_Engine.SchemaV2
{
    class NodeTab : TabControl, ITrackable
    {
        private readonly Configuration config;

        public bool IsRevised
        {
            get
            {
                // False when there are no tabs; items that are not trackable are skipped, and Any
                // stops at the first revised one.
                return this.Items == null || this.Items.Count <= 0 ? false : (this.Items.Cast<Object>()).Select(elem => elem as ITrackable).Any(trackedElement => trackedElement != null && trackedElement.IsRevised);
            }
        }

        private NodeTab()
        {
            TabStripPlacement = System.Windows.Controls.Dock.Left;
            this.ContextMenu = null;
            this.Margin = new System.Windows.Thickness(3.0);
            this.Padding = new System.Windows.Thickness(3.0);
        }

        public NodeTab(XmlNodeList nodes, Configuration config)
            : this()
        {
            this.config = config;
            // Only children named as node elements become tabs; any other child is ignored.
            foreach (var node in nodes.Cast<XmlNode>().Where(node => String.Equals(node.Name, DxuSchema.Node)))
            {
                Items.Add(new NodeTabItem(node, config));
            }
        }

        public void ResetValue()
        {
            if (Items == null || Items.Count <= 0) return;
            foreach (var item in Items.OfType<ITrackable>())
            {
                item.ResetValue();
            }
        }

        public void UndoChanges()
        {
            if (Items == null || Items.Count <= 0) return;
            foreach (var item in Items.OfType<ITrackable>())
            {
                item.UndoChanges();
            }
        }
    }

    class NodeTabItem : TabItem, IDxuElement, ITrackable
    {
        public DxuId DxuId { get; private set; }
        public string Notes { get; set; }
        /// <summary>
        /// Looked up again on every access; it is null when the tab has no Nodes content, such as
        /// an element with no children.
        /// </summary>
        public ITrackable ChildElement { get { return Search.TrackableInUI(Content as Nodes); } }
        public bool IsRevised
        {
            // A tab whose trackable cannot be found never counts as revised.
            get { ITrackable element = ChildElement; return element != null && element.IsRevised; }
        }
        public string Note
        {
            get { return null; }
        }

        public UI_Engine.Configuration Config
        {
            get { return config; }
        }

        private readonly Configuration config;

        private NodeTabItem(string id, Configuration config)
        {
            // The element's "id" attribute becomes the tab's DxuId.
            DxuId = new DxuId(id, false);
            this.config = config;
            this.ContextMenu = config.ContextMenu.GetContextualMenu(this);
            Loaded += Page_Loaded;
            this.Margin = new System.Windows.Thickness(0);
            this.Padding = new System.Windows.Thickness(5.0);// This is barely visible on a 1920x1080 resolution.
        }

        public NodeTabItem(XmlNode node, Configuration config)
            : this(node.Attributes["id"].Value, config)
        {
            var header = new ViewHeader();
            header.Label.Text = I18N.GetLabel(node);
            header.ContextMenu = null;
            header.HideComment();
            this.Header = header;
            // An element without children leaves Content null, so revision checks, reset and undo
            // have nothing to act on.
            if (node.HasChildNodes)
            {
                this.Content = PopulateNodesOrElements(node.ChildNodes);
            }
        }

        private void Page_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
        }

        private Nodes PopulateNodesOrElements(XmlNodeList childrenOfView)
        {
            // Null for a missing or empty list, so no empty panel is created.
            if (childrenOfView == null || childrenOfView.Count <= 0) return null;
            return new Nodes(childrenOfView, config);
        }

        /// <summary>
        /// Let the appropriate element decide how to reset themselves
        /// </summary>
        public void ResetValue()
        {
            // Reset is handed to the panel's trackable; nothing happens when none is found.
            var element = ChildElement;
            if (element != null)
            {
                element.ResetValue();
            }
        }

        public void UndoChanges()
        {
            var element = ChildElement;
            if (element != null)
                element.UndoChanges();
        }

        public void OnNoteChanged()
        {
            var header = Header as TextBlock;
            if (header != null)
                header.ToolTip = Note;
        }
        /// <summary>
        /// Clearing values does nothing for a tab.
        /// </summary>
        public void ClearValueAction() { }
    }
}
