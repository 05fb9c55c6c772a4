using System.Windows;
using System.Windows.Controls;
using UI_Engine.CustomControls;
using System.Xml;

namespace UI_Engine.UI
{
    /**
     * The View class handles loading the UI part.
     * It can be use to either select the whole view :
     * - Check to see if anything has been changed on this view
     * - Reset anything on this view.
     * - Undo changes
     */
    class View : TabItem, IDxuElement, ITrackable
    {
        private readonly Configuration _config;
        #region Implementation Fields
        public DxuId DxuId { get; private set; }
        

        /// <summary>
        /// Only the XmlNode constructor builds the header and content.
        /// </summary>
        private View(string id, Configuration config)
        {
            // Setting up initial implementing fields.
            DxuId = new DxuId(id);
            _config = config;

            // These lines set inherited UI properties from eventual Parent.
            this.VerticalAlignment = VerticalAlignment.Stretch;

            // When the element and its parent are loaded in memory.
            this.Loaded += View_Loaded;

            // Some resetting is needed.
            this.Margin = new Thickness(AppConsts.ROOT_MARGIN);
            this.Padding = new Thickness(AppConsts.ROOT_PADDING);

        }
        #endregion
        #region Class Constructors

        // Standard class constructor
        internal View(XmlNode node, Configuration config) : this(node.Attributes["id"].Value, config)
        {
            ViewHeader myHead = new ViewHeader();
            // The menu is attached to the HeaderGrid, which receives right clicks on the tab
            // header.
            myHead.HeaderGrid.ContextMenu = _config.ContextMenu.GetContextualMenu(this);
            myHead.Label.Text = I18N.GetLabel(node);
            // Back reference so that handlers on the header grid can reach this view.
            myHead.HeaderGrid.viewNode = this;
            base.Header = myHead;
      
            // Reading the children nodes
            UIElement childs = config.schema.GetViewChildren(node.ChildNodes, _config);
            
            // A view without children keeps no Content.
            if (childs != null)
            {
                this.Content = childs;
            }
        }
        #endregion

        #region Events
        private void View_Loaded(object sender, RoutedEventArgs e)
        {
            OnNoteChanged();
        }
        #endregion

        /// <summary>
        /// Searched again on every access, so it follows any change to Content.
        /// </summary>
        private ITrackable ChildElement { get
        {
            return Search.TrackableInUI(Content as UIElement);
        } }
        #region Checking for revision on User Interface.
        /**
         * Standard function used for checking inner changes.
         */
        public bool IsRevised
        {

            get
            {
                var treeView = ChildElement;
                // The view counts as revised only through its trackable content.
                if (treeView != null && treeView.IsRevised)
                    return true;


                return false;
            }
        }
        #endregion

        #region Reset State current User interface
        /**
         * Standard function reseting interface.
         */
        public void ResetValue()
        {
            var treeView = ChildElement;
            if (treeView != null)
            {

                treeView.ResetValue();
            }

        }
        #endregion

        #region Undo on User Interface
        /**
         * Standard function undoing changes.
         */
        public void UndoChanges()
        {
            var treeView = ChildElement;
            if (treeView != null)
            {
                treeView.UndoChanges();

            }

        }
        #endregion

        #region Implementation from interfaces
        public string Note
        {
            get
            {
                if (_config.Notes.ContainsKey(DxuId.Id))
                {
                    return _config.Notes[DxuId.Id];
                }
                return null;
            }
        }

        public void OnNoteChanged()
        {
            ViewHeader tabHeader = Header as ViewHeader;
            if (tabHeader != null)
            {
                // A blank or whitespace note counts as no note: the tooltip is cleared and the
                // comment marker is hidden.
                if (string.IsNullOrWhiteSpace(Note))
                {
                    tabHeader.ToolTip = null;
                    tabHeader.HideComment();
                }
                else
                {
                    tabHeader.ToolTip = Note;
                    tabHeader.ShowComment();
                }
            }
        }

        public Configuration Config
        {
            get { return _config; }
        }

        /// <summary>
        /// A view holds no value of its own, so there is nothing to clear.
        /// </summary>
        public void ClearValueAction()
        {
            
        }
        #endregion

    }
}
