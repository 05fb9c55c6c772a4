/*
 * Builds a tree item from a schema node element, adding each child node element as a sub-item and,
 * through the element's "ref" looked up in the configuration's ids, either one more sub-item or a
 * grid of leaf elements. Selecting the item moves that grid into a scroll viewer, which is placed
 * in the nearest enclosing Nodes panel in place of the contents shown before. Revision checks,
 * reset and undo go to the grid and to every trackable sub-item, while clearing values goes only
 * to sub-items. Notes are looked up by the item's id and drive the header's tooltip and comment
 * marker.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;
using System.Xml;
using UI_Engine.CustomControls;
using UI_Engine.UI;

namespace UI_Engine.SchemaV2
{
    internal class Node : UI_Engine.UI.Node
    {
        private static readonly log4net.ILog log = 
            log4net.LogManager.GetLogger(typeof(Node));

        /// <summary>
        /// Set in the private constructor before the context menu is built, and used by every child
        /// item and leaf grid this item creates.
        /// </summary>
        private readonly Configuration _config;
        /// <summary>
        /// Created on the first non-node ref and left null for items that only hold sub-nodes; it
        /// is never added to Items, so it becomes visible only through selection.
        /// </summary>
        private LeafElements GridContents;

        /// <summary>
        /// Runs before the public constructor reads the element, so _config is ready when child
        /// items are created there.
        /// </summary>
        private Node(string id, Configuration config, XmlNode node)
            : base(node, config)
        {
            // Initializing the naming variables:
            _config = config; // Setting the common Configuration object for all the nodes
            this.ContextMenu = _config.ContextMenu.GetContextualMenu(this);
            IsExpanded = true; // Because we are expecting the tree structure to be shown open.
            Selected += Node_Selected;
            Margin = new Thickness(0.0);
            Padding = new Thickness(5.0);
            HorizontalAlignment = HorizontalAlignment.Stretch;
            this.Foreground = System.Windows.Media.Brushes.Black;
        }

        public override string Note
        {
            get
            {
                // Null when no note is stored for this item's id.
                return _config.Notes.ContainsKey(DxuId.Id) ? _config.Notes[DxuId.Id] : null;
            }
        }

        public override bool IsRevised
        {
            get
            {
                // The grid is checked first, then the sub-items; the first revised one ends the
                // search.
                if (GridContents != null && GridContents.IsRevised)
                    return true;
                if (Items != null && Items.Count > 0)
                    foreach (var item in Items)
                    {
                        ITrackable element = item as ITrackable;
                        if (element != null && element.IsRevised)
                            return true;
                    }
                return false;
            }
        }

        public override UI_Engine.Configuration Config
        {
            get
            {
                return _config;
            }
        }

        private void Node_Selected(object sender, RoutedEventArgs routedEvent)
        {
            try
            {
                // Marking the bubbling Selected event handled keeps enclosing Node items from
                // running this handler and replacing this grid with their own.
                routedEvent.Handled = true;
                // this is for putting the leaf node contents at the correct place in the UI, and then putting them back in place
                Nodes parent = GetParent(Parent as FrameworkElement);
                if (parent != null)
                {
                    // Only the child at index 1 is removed, so the panel is expected to hold at
                    // most one child after its first: the contents shown by the last selection.
                    if (parent.Children.Count > 1)
                        parent.Children.RemoveAt(1);
                    if (GridContents != null)
                    {
                        var scrollViewer = new ScrollViewer
                        {
                            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                            HorizontalScrollBarVisibility = ScrollBarVisibility.Auto,
                            VerticalAlignment = VerticalAlignment.Stretch,
                            HorizontalAlignment = HorizontalAlignment.Stretch
                        };
                        // GridContents is reused on every selection and is still the content of
                        // the scroll viewer of the previous one; it is detached from that first.
                        var oldViewer = LogicalTreeHelper.GetParent(GridContents) as ContentControl;
                        if (oldViewer != null)
                            oldViewer.Content = null;
                        // the add content adds a logical child; if it is still attached here,
                        // we remove the logical child and carry on
                        try
                        {
                            scrollViewer.Content = GridContents;
                        }
                        catch (InvalidOperationException)
                        {
                            // Detaching the grid from this item's logical children lets the second
                            // assignment succeed; if that also fails, the error is logged and the
                            // viewer is still added, empty.
                            try
                            {
                                RemoveLogicalChild(GridContents);
                                scrollViewer.Content = GridContents;
                            }
                            catch (Exception ex)
                            {
                                log.Error(ex);
                            }
                        }
                        // The viewer takes the grid's row and column (row 0, column 1 as set in
                        // AddElement), so it occupies the cell the grid was meant for.
                        scrollViewer.SetValue(Grid.RowProperty, GridContents.GetValue(Grid.RowProperty));
                        scrollViewer.SetValue(Grid.ColumnProperty, GridContents.GetValue(Grid.ColumnProperty));
                        parent.Children.Add(scrollViewer);
                    }
                }
                else
                {
                    // Reached when no Nodes ancestor exists in the logical tree.
                    MessageBox.Show("Cannot find parent of this node");
                }
            }
            catch (Exception exception)
            {
                log.Error(exception);
            }
        }

        /// <summary>
        /// Walks the logical Parent chain upward and returns the first Nodes found, or null when
        /// the chain ends or a parent is not a FrameworkElement.
        /// </summary>
        private Nodes GetParent(FrameworkElement frameworkElement)
        {
            if (frameworkElement == null) return null;
            if (frameworkElement is Nodes) return (Nodes)frameworkElement;
            return frameworkElement.Parent is FrameworkElement ? GetParent(frameworkElement.Parent as FrameworkElement) : frameworkElement.Parent as Nodes;
        }

        /// <summary>
        /// The "id" attribute must exist, since it is read before the element name is checked; any
        /// element not named as a node throws InvalidXmlException.
        /// </summary>
        public Node(XmlNode node, UI_Engine.Configuration config)
            : this(node.Attributes["id"].Value, config as Configuration, node)
        {
            if (String.Equals(node.Name, DxuSchema.Node))
            {
                var header = new ViewHeader();
                header.Label.Text = I18N.GetLabel(node);
                header.HeaderGrid.nodeElement = this;
                header.HideComment();
                this.Header = header;
                // Only direct children named as node elements become sub-items; any other child is
                // ignored here.
                if (node.ChildNodes.Count > 0)
                    foreach (var xmlNode in node.ChildNodes.Cast<XmlNode>().Where(xmlNode => String.Equals(xmlNode.Name, DxuSchema.Node)))
                    {
                        Items.Add(new Node(xmlNode, _config));
                    }
                var attribute = node.Attributes["ref"];
                // A ref that is missing from the configuration's ids is skipped without error.
                if (attribute != null && config.Ids.ContainsKey(attribute.Value))
                {
                    AddElement(config.Ids[attribute.Value]);
                }
            }
            else
            {
                throw new InvalidXmlException(string.Format("Expected: {0} Got: {1}", DxuSchema.Node, node.Name));
            }
        }
        // A method for adding a node or leaf to the UI. This method works for both types of nodes, so no seperation of concerns for this method.
        private void AddElement(XmlNode node)
        {
            if (node != null)
            {
                // A referenced node element becomes one more sub-item; any other element
                // contributes each of its children to the shared grid.
                if (String.Equals(node.Name, DxuSchema.Node))
                {
                    Items.Add(new Node(node, _config));
                }
                else
                {
                    if (GridContents == null)
                    {
                        GridContents = new LeafElements();
                        // Row 0, column 1 is later copied onto the scroll viewer in Node_Selected.
                        GridContents.SetValue(Grid.RowProperty, 0);
                        GridContents.SetValue(Grid.ColumnProperty, 1);
                    }
                    foreach (XmlNode childNode in node.ChildNodes)
                    {
                        GridContents.AddElement(childNode, _config);
                    }
                }
            }
            else
            {
                throw new InvalidXmlException("Node is null when adding element");
            }
        }

        /// <summary>
        /// Let the appropriate element decide how to reset themselves
        /// </summary>
        public override void ResetValue()
        {
            // The grid is reset before the early return, so it is reset even when the item has no
            // sub-items; UndoChanges follows the same order.
            if (GridContents != null)
            {
                GridContents.ResetValue();
            }
            if (Items == null || Items.Count <= 0) return;
            foreach (var item in Items)
            {
                var element = item as ITrackable;
                if (element != null)
                {
                    element.ResetValue();
                }
            }
        }

        public override void UndoChanges()
        {
            if (GridContents != null)
            {
                GridContents.UndoChanges();
            }
            if (Items == null || Items.Count <= 0) return;
            foreach (var item in Items)
            {
                var element = item as ITrackable;
                if (element != null)
                {
                    element.UndoChanges();
                }
            }
        }

        public override void OnNoteChanged()
        {
            var header = this.Header as ViewHeader;
            if (header == null) return;
            // A null, empty or whitespace-only note clears the tooltip and hides the marker.
            if (string.IsNullOrWhiteSpace(Note))
            {
                header.ToolTip = null;
                header.HideComment();
            }
            else
            {
                header.ToolTip = Note;
                header.ShowComment();
            }
        }
        /// <summary>
        /// Only sub-items implementing IDxuElement are cleared; the leaf grid is not touched here.
        /// </summary>
        public override void ClearValueAction()
        {
            if (Items == null || Items.Count <= 0) return;
            foreach (var item in Items)
            {
                var element = item as IDxuElement;
                if (element != null)
                {
                    element.ClearValueAction();
                }
            }
        }
    }
}
