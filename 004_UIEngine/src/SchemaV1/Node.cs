/*
 * Builds one tree node per nav item of the configuration XML. The header shows the localized label
 * and any note, and child nav items become child nodes. The elements of the configuration entry
 * whose id matches the nav item's id, minus "_NAVITEM", fill a LeafElements panel. Selecting a
 * node puts that panel, wrapped in a new ScrollViewer, into the parent Nodes grid, where it
 * replaces the panel of the previous selection. Revision checks, reset and undo go down the same
 * tree: first to the panel, then to each child item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xml;
using UI_Engine.CustomControls;
using Brushes = System.Windows.Media.Brushes;

namespace UI_Engine.SchemaV1
{
    internal class Node: UI.Node
    {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(Node));
        private readonly Configuration _config;
        /// <summary>
        /// Created on first need in AddElement and kept for the node's life. It stays null when the
        /// matching entry has no leaf content, and then selection adds nothing to the grid.
        /// </summary>
        private UI.LeafElements GridContents;

        private void Node_Loaded(object sender, RoutedEventArgs e)
        {
            // This is for proper highlighting of node labels.
            OnNoteChanged();
        }

        public override string Note
        {
            get {
                // Notes are keyed by the node's DxuId.Id; a node with no entry has a null note.
                return _config.Notes.ContainsKey(DxuId.Id) ? _config.Notes[DxuId.Id] : null;}
        }

        public override bool IsRevised
        {
            get
            {
                
                // The node counts as revised if the leaf panel is revised or any child that
                // implements ITrackable is; checking stops at the first revised one.
                if (GridContents!=null && GridContents.IsRevised) 
                {
                    return true;
                }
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
        public override global::UI_Engine.Configuration Config
        {
            get { return _config; }
        }

        void Node_Selected(object sender, RoutedEventArgs routedEvent)
        {
            try
            {
                routedEvent.Handled = true; // stop node from getting selected twice
                // Starts from the logical Parent and climbs until a Nodes container is found.
                UI.Nodes parentGrid = GetParent(Parent as FrameworkElement);
                if (parentGrid != null)
                {
                    // Remove any existing leafelement that is added near this node
                    if (parentGrid.Children.Count > 1)
                    {
                        // The Nodes grid is treated as holding the tree at index 0 and at most one
                        // content viewer after it. Removing index 1 drops the viewer of the
                        // earlier selection before the new one is added.
                        parentGrid.Children.RemoveAt(1);
                    }

                    if (GridContents != null)
                    {
                        // Every selection makes a new ScrollViewer, while GridContents is reused,
                        // which is why it has to be detached from the previous viewer below.
                        ScrollViewer scrollViewer = new ScrollViewer
                        {
                            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                            HorizontalScrollBarVisibility = ScrollBarVisibility.Auto,
                            VerticalAlignment = VerticalAlignment.Stretch,
                            HorizontalAlignment = HorizontalAlignment.Stretch,
                        };
                        // GridContents is still the content of the ScrollViewer of a previous
                        // selection; it is detached from that first, else assigning it throws
                        // InvalidOperationException.
                        ContentControl oldViewer = LogicalTreeHelper.GetParent(GridContents) as ContentControl;
                        if (oldViewer != null)
                        {
                            oldViewer.Content = null;
                        }
                        try
                        {
                            scrollViewer.Content = GridContents;
                        }
                        catch (InvalidOperationException)
                        {
                            // Fallback: if the content is still held as a logical child of this
                            // node, removing it here lets the assignment succeed. A second failure
                            // is only logged, and the viewer is still added, without content.
                            try
                            {
                                RemoveLogicalChild(GridContents);
                                scrollViewer.Content = GridContents;
                            }
                            catch (Exception e)
                            {
                                log.Error(e);
                            }
                        }

                        // The viewer takes the panel's grid cell, row 0 and column 1 as set in
                        // AddElement, so it occupies the cell the panel was given.
                        scrollViewer.SetValue(Grid.RowProperty, GridContents.GetValue(Grid.RowProperty));
                        scrollViewer.SetValue(Grid.ColumnProperty, GridContents.GetValue(Grid.ColumnProperty));
                        parentGrid.Children.Add(scrollViewer);
                    }

                }
                else
                {
                    MessageBox.Show("Cannot find parent of this node");
                }

            }
            catch (Exception ex)
            {
                // Any failure during selection is logged and swallowed, so the event handler never
                // throws.
                log.Error(ex);
            }
        }

        /// <summary>
        /// Walks up the logical Parent chain recursively. It returns null when the chain ends, or
        /// reaches a parent that is not a FrameworkElement, before any Nodes is found.
        /// </summary>
        private UI.Nodes GetParent(FrameworkElement frameworkElement)
        {
            if (frameworkElement == null)
            {
                return null;
            }
            if (frameworkElement is UI.Nodes)
            {
                return (UI.Nodes) frameworkElement;
            }
            
            if (frameworkElement.Parent is FrameworkElement)
            {
                return GetParent(frameworkElement.Parent as FrameworkElement);
            }
            if (frameworkElement.Parent is UI.Nodes)
            {
                return frameworkElement.Parent as UI.Nodes;
            }

            return null;
        }

        public Node(XmlNode node, global::UI_Engine.Configuration config) : base(node,config as Configuration)
        {
            // The cast needs a SchemaV1 Configuration; _config is used at once for the context
            // menu.
            _config = config as Configuration;
            ContextMenu = _config.ContextMenu.GetContextualMenu(this); // must remove and add for each node
            IsExpanded = true;
            Selected += Node_Selected;
            Loaded += Node_Loaded;
            Margin = new Thickness(0);
            Padding = new Thickness(5);
            HorizontalAlignment = HorizontalAlignment.Stretch;
            Foreground = Brushes.Black;
            if (string.Equals(node.Name,DxuSchema.NavItem))
            {
                // Create a header for the node that is shown...
                ViewHeader header = new ViewHeader()
                {
                    Label = { Text = I18N.GetLabel( node ) }
                };
                header.HeaderGrid.nodeElement = this;
                Header = header;
                // Check if the navitem has child navitems.... If so, create a bunch of child items.
                if (node.ChildNodes.Count > 0)
                {
                    // Only direct children named as nav items become child nodes. Each one
                    // recurses through this constructor, so the whole nav subtree is built up
                    // front.
                    IEnumerable<XmlNode> navitems = node.ChildNodes.Cast<XmlNode>().Where(xmlNode => string.Equals(xmlNode.Name,DxuSchema.NavItem));
                    foreach (var navitem in navitems)
                    {
                        Items.Add(new Node(navitem, _config));
                    }
                }

                // Add stuff into this node as children.
                String nodeid = node.Attributes["id"].Value.Replace("_NAVITEM", "");
                // The id attribute must be present, else reading its Value throws. Every
                // "_NAVITEM" in it is removed, so "NETWORK_NAVITEM" gives "NETWORK", and that id's
                // configuration entry supplies the node's contents. An id with no entry leaves the
                // node without content.
                if (config.Ids.ContainsKey(nodeid))
                {
                    AddElement(config.Ids[nodeid]);
                }
            }
            else
            {
                throw new InvalidXmlException(String.Format("Expected: {0} Got: {1}",DxuSchema.NavItem,node.Name));
            }
        }

        private void AddElement(XmlNode node)
        {
            if (node != null)
            {
                // An element named as DxuSchema.Node becomes a child tree node; anything else is
                // treated as a container whose children are added to the leaf panel.
                if (string.Equals(node.Name,DxuSchema.Node))
                {
                    Items.Add(new Node(node, _config));
                }
                else
                {
                    // The panel is made once, placed in grid row 0 and column 1, and given this
                    // node as Parent; later calls append to it.
                    if (GridContents == null)
                    {
                        GridContents = new global::UI_Engine.UI.LeafElements();
                        GridContents.SetValue(Grid.RowProperty, 0);
                        GridContents.SetValue(Grid.ColumnProperty, 1);
                        GridContents.Parent = this;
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

        public override void ResetValue()
        {
            // Reset and undo both reach the leaf panel first, then each child that implements
            // ITrackable, so the whole subtree is covered.
            if (GridContents!=null)
            {
                GridContents.ResetValue();
            }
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

        public override void UndoChanges()
        {
            if (GridContents != null)
            {
                GridContents.UndoChanges();
            }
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

        public override void OnNoteChanged()
        {
            var theader = Header as ViewHeader;
            if (theader != null)
            {
                // A blank or whitespace-only note counts as no note: the tooltip is cleared and
                // the comment marker hidden.
                if (string.IsNullOrWhiteSpace(Note))
                {
                    theader.ToolTip = null;
                    theader.HideComment();
                }
                else
                {
                    theader.ToolTip = Note;
                    theader.ShowComment();
                }
            }
        }

        public override void ClearValueAction()
        {
            if (Items != null && Items.Count > 0)
            {
                // Forwarded only to child items that implement IDxuElement; the leaf panel gets no
                // call from here.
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
}
