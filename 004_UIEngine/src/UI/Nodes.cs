/*
 * A grid holding one scrollable TreeView, into which schema-parsed nodes are added in XML order.
 * The private constructor builds the tree and its ScrollViewer, and the XML constructor fills it.
 * Revision, reset and undo fan out to every top-level tree item that is ITrackable; deeper items
 * are reached only through those items' own implementations.
 */
using System.Windows;
using System.Windows.Controls;
using System.Xml;

namespace UI_Engine.UI
{
    class Nodes : DynamicGrid, ITrackable
    {
        private readonly TreeView TreeView;
        private readonly Configuration Config;

        private Nodes(Configuration config)
            : base(true, false)
        {
            
         

            AddColumn();
            AddColumn(false);

            ContextMenu = null;

            int row = NextRow;
            Config = config;
            TreeView = new TreeView();
            TreeView.Padding = new Thickness(AppConsts.GROUP_PADDING);
            TreeView.Margin = new Thickness(AppConsts.GROUP_MARGIN);

            TreeView.SetValue(Grid.RowProperty, row);                // Here we set the row for the control
            TreeView.SetValue(Grid.ColumnProperty, 0);

            // Both scroll bars are set to appear only when the tree outgrows the available space.
            ScrollViewer TreeViewScrollViewer = new ScrollViewer();
            TreeViewScrollViewer.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            TreeViewScrollViewer.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
            TreeViewScrollViewer.HorizontalAlignment = HorizontalAlignment.Stretch;
            TreeViewScrollViewer.Content = TreeView;

            Children.Add(TreeViewScrollViewer);

            TreeView.Loaded += TreeView_Loaded;
            Margin = new Thickness(AppConsts.GROUP_MARGIN);
        }

        internal Nodes(XmlNodeList nodeNodes, Configuration config)
            : this(config)
        {
            if (nodeNodes != null && nodeNodes.Count > 0)
            {
                foreach (XmlNode subnode in nodeNodes)
                {
                    // Nodes for which the schema returns null are skipped.
                    Node node = config.schema.GetNode(subnode,config);
                    if (node != null)
                    {
                        AddNode(node);
                    }
                }
            }
        }

        /// <summary>
        /// After the first layout, the tree's minimum width is fixed at its rendered width plus
        /// one, so it does not shrink below that and the scroll viewer scrolls instead.
        /// </summary>
        void TreeView_Loaded(object sender, RoutedEventArgs e)
        {
            TreeView.MinWidth = (TreeView.ActualWidth + 1);
            TreeView.SetValue(ScrollViewer.HorizontalScrollBarVisibilityProperty,ScrollBarVisibility.Auto);
        }

        internal void AddNode(Node node)
        {
            TreeView.Items.Add(node);
        }

        #region ITrackable

        public bool IsRevised
        {
            get
            {
                // An empty tree reports no revision.
                if (TreeView != null && TreeView.Items != null && TreeView.Items.Count > 0)
                {
                    foreach (object item in TreeView.Items)
                    {
                        ITrackable element = item as ITrackable;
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
            if (TreeView != null && TreeView.Items != null && TreeView.Items.Count > 0)
            {
                foreach (object item in TreeView.Items)
                {
                    ITrackable element = item as ITrackable;
                    if (element != null)
                    {
                        element.ResetValue();
                    }
                }
            }
        }

        public void UndoChanges()
        {
            if (TreeView != null && TreeView.Items != null && TreeView.Items.Count > 0)
            {
                foreach (object item in TreeView.Items)
                {
                    ITrackable element = item as ITrackable;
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
