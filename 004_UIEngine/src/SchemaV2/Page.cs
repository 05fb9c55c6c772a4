/*
 * A tab page built from a page element, with the element's children laid out as a LeafElements
 * grid. The element descendants of a "rules" child are turned into rule details through the V2
 * configuration and registered when they have both sources and destinations. Notes are looked up
 * by the page id and shown on the header when it is a ViewHeader.
 */
using System.Xml;
using System.Windows.Controls;
using UI_Engine.UI;
using UI_Engine.CustomControls;

namespace UI_Engine.SchemaV2
{
    class Page : TabItem, IDxuElement, ITrackable
    {
        private readonly UI_Engine.Configuration _config;
        public DxuId DxuId { get; private set; }
        public string Notes { get; set; }

        private Page(string id, UI_Engine.Configuration config)
        {
            // The element's "id" attribute becomes the page's DxuId.
            DxuId = new DxuId(id, false);
            _config = config;
            Loaded += Page_Loaded;
            this.Margin = new System.Windows.Thickness(0);
            this.Padding = new System.Windows.Thickness(5.0);// This is barely visible on a 1920x1080 resolution.
        }

        public Page(XmlNode node, UI_Engine.Configuration config)
            : this(node.Attributes["id"].Value, config)
        {
            if (node.HasChildNodes)
            {
                Content = populateNodesOrElements(node.ChildNodes);
                XmlNode rules = null;
                foreach (XmlNode child in node.ChildNodes)
                {
                    // If there are several "rules" children, only the last one is indexed.
                    if (child.Name == "rules")
                        rules = child;
                }
                if (rules != null)
                    IndexRules(rules.ChildNodes, config as Configuration);
            }
        }

        /// <summary>
        /// Visits every node at every depth; each element is offered to indexRule, and its own
        /// children are visited afterwards, so elements nested inside a rule are offered too.
        /// </summary>
        private void IndexRules(XmlNodeList ruleNodes, Configuration v2config)
        {
            foreach (XmlNode node in ruleNodes)
            {
                if (node.NodeType == XmlNodeType.Element)
                {
                    RuleDetails ruleDetails = v2config.indexRule(node);
                    // A rule is registered only with at least one destination and at least one
                    // source.
                    if (ruleDetails != null && ruleDetails.RuleDests != null && ruleDetails.Source != null && ruleDetails.RuleDests.Length > 0 && ruleDetails.Source.Length > 0)
                        v2config.AddRule(ruleDetails);
                }
                if (node.HasChildNodes)
                    IndexRules(node.ChildNodes, v2config);
            }
        }

        private void Page_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
        }

        private DynamicGrid populateNodesOrElements(XmlNodeList childrenOfView)
        {
            // Null for a missing or empty list, so no empty grid is created.
            if (childrenOfView != null && childrenOfView.Count > 0)
            {
                return new LeafElements(childrenOfView, _config);
            }
            return null;
        }

        ITrackable ChildElement { get { return Search.TrackableInUI(Content as Nodes); } }
        public bool IsRevised
        {
            get { ITrackable element = ChildElement; return element != null && element.IsRevised; }
        }

        /// <summary>
        /// Let the appropriate element decide how to reset themselves
        /// </summary>
        public void ResetValue()
        {
            var element = ChildElement;
            // Reset and undo go to the content's trackable and do nothing when none is found.
            if (element != null) element.ResetValue();
        }

        public void UndoChanges()
        {
            var element = ChildElement;
            if (element != null) element.UndoChanges();
        }


        public string Note
        {
            get
            {
                return _config.Notes.ContainsKey(DxuId.Id) ? _config.Notes[DxuId.Id] : null;
            }
        }

        public void OnNoteChanged()
        {
            var header = Header as ViewHeader;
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

        public UI_Engine.Configuration Config
        {
            get { return _config; }
        }

        /// <summary>
        /// Clearing values does nothing for a page.
        /// </summary>
        public void ClearValueAction()
        {
        }
    }
}
