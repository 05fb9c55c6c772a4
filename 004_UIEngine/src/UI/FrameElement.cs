/*
 * A framed group box for a branch element. Its header shows the localized label, and its content
 * is a LeafElements grid built from the element children of the XML node. Revision, reset and undo
 * requests pass straight through to that grid. Once the control is loaded, its tooltip shows the
 * configuration's note for this id.
 */
using System.Windows;
using System.Windows.Controls;
using System.Xml;


namespace UI_Engine.UI
{
    class FrameElement : GroupBox, IBranchElement, IDxuElement, ITrackable
    {
        private readonly string _label;
        private readonly Configuration _config;

        public DxuId DxuId { get; private set; }
        public string Label { get { return _label; } }
        public LeafElements Grid;
        private FrameElement(string id, Configuration config)
        {
            DxuId = new DxuId(id, false);                            
            _config = config;
            VerticalAlignment = VerticalAlignment.Center;

            Margin = new Thickness(AppConsts.GROUP_MARGIN);
            Padding = new Thickness(AppConsts.GROUP_PADDING);

            // The note is applied on Loaded rather than here, so the tooltip reflects the notes
            // present when the frame is shown.
            Loaded += FrameElement_Loaded;               
        }
        /// <summary>
        /// Requires an id attribute on the node; without one, reading Value throws before the body
        /// runs.
        /// </summary>
        internal FrameElement(XmlNode node, Configuration config)
            : this(node.Attributes["id"].Value, config)
        {
            TextBlock textBlock = new TextBlock();

            _label = I18N.GetLabel(node);
            textBlock.Text = Label;

            Header = textBlock;

           


            // A node with no children leaves Grid null and Content unset. The tracking members
            // below treat that as nothing revised and nothing to reset or undo.
            if (node.HasChildNodes)
            {               
                  Grid = new LeafElements();
                 Content = Grid;
                foreach (XmlNode subnode in node.ChildNodes)
                {
                    // Text, comment and whitespace nodes are skipped; each element child becomes a
                    // row through LeafElements.AddElement.
                    if (subnode.NodeType == XmlNodeType.Element)
                    {
                        Grid.AddElement(subnode, _config);
                    }
                }
            }
        }



        void FrameElement_Loaded(object sender, RoutedEventArgs e)
        {
            OnNoteChanged();
        }


        #region ITrackable

        public bool IsRevised
        {
            get
            {
                if (Grid == null)
                {
                    return false;
                }

                return Grid.IsRevised;
            }
        }

        public void ResetValue()
        {
            if (Grid != null)
            {
                Grid.ResetValue();
            }
        }

        public void UndoChanges()
        {
            if (Grid != null)
            {
                Grid.UndoChanges();
            }
        }

        #endregion

        #region IDxuElement

        public string Note
        {
            get
            {
                // Yields null when no note exists for this id, and assigning that to ToolTip
                // removes the tooltip.
                if (_config.Notes.ContainsKey(DxuId.Id))
                {
                    return _config.Notes[DxuId.Id];
                }

                return null;
            }
        }

        public void OnNoteChanged()
        {
            ToolTip = Note;
        }

        #endregion

        public Configuration Config
        {
            get { return _config; }
        }

        public void ClearValueAction()
        {
          
        }
    }
}
