/*
 * A union-valued control built from an element whose "comboOptions" child fills a combo box with
 * id-to-label choices and whose "option" children each become a LeafElements grid keyed by their
 * ref. Only the grid of the param's default variant is placed in the frame at first, and its leaf
 * beans form the initial union value. The control listens to its union container and observes
 * every leaf bean of every option; on a change it can swap in the grid of the new variant, copy
 * values into its leaves with their rules paused, then refresh color and font and check
 * dependencies. Reading Bean gathers the current variant's leaf beans back into the union value.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using UI_Engine.UI;

namespace UI_Engine.SchemaV2
{
    // This is a more complex version of the Union element for V2 of the schema. Will still be required for backwards compatibility.
    // Could be coverted into a first class citizen element, but for for not, changed to be a custom element.
    internal class OptionsElement : UserControl, ILeafElement, IBranchElement, IDxuElement, ITrackable, ILableable, IValueChangeListener<UnionObject>, IValueChangeObserver
    {
        /// <summary>
        /// After construction it holds the default grid followed by the combo box; OnValueChanged
        /// and ChangeVariant replace its children with the chosen grid alone.
        /// </summary>
        private readonly DynamicGrid externalFrame;
        /// <summary>
        /// Maps each option ref to its grid; a variant takes effect only if it is a key here.
        /// </summary>
        private readonly Dictionary<string, LeafElements> idIndex;
        /// <summary>
        /// Maps option id to label; a repeated id keeps the last label.
        /// </summary>
        private Dictionary<string, string> comboItems;
        private readonly ComboBox comboBox;
        public DxuId DxuId { get; private set; }
        public string Label { get { return _label; } }
        private readonly string _label;

        private readonly UnionContainer value;
        private Param param;
        private readonly Configuration _config;

        private OptionsElement(string id, Configuration config)
        {
            DxuId = new DxuId(id, true);
            _config = config;
            VerticalAlignment = VerticalAlignment.Center;
            Margin = new System.Windows.Thickness(3.0);
            Padding = new System.Windows.Thickness(3.0);
            // True by default; while false, value changes skip the dependency check.
            CheckRules = true;
        }

        /// <summary>
        /// The element needs a "ref" attribute, and its param must be found, because
        /// param.DefaultVariant is read after the loop and for each option.
        /// </summary>
        internal OptionsElement(XmlNode node, Configuration config)
            : this(node.Attributes["ref"].Value, config)
        {
            _label = I18N.getLabelFromResources(DxuId.Id);
            externalFrame = new DynamicGrid();
            ArrayItem defaultItems = null;
            comboItems = new Dictionary<string, string>();
            idIndex = new Dictionary<string, LeafElements>();
            param = config.Search.ParamFromId(DxuId.Id) as Param;
            if (node.HasChildNodes)
            {
                // The frame becomes the content only when the element has children; otherwise the
                // control shows nothing.
                Content = externalFrame; // Adding the external frame to the UI content of this control.
                foreach (XmlNode childNode in node.ChildNodes)
                {
                    if (childNode.NodeType == XmlNodeType.Element && String.Equals(childNode.Name, "comboOptions"))
                    {
                        comboBox = new ComboBox();
                        comboBox.SelectionChanged += ComboElement_SelectionChanged;
                        foreach (XmlNode option in childNode.ChildNodes)
                        {
                            comboItems[option.Attributes["id"].Value] = option.Attributes["label"].Value;
                        }
                        // Shows each option's label and selects by its id.
                        comboBox.DisplayMemberPath = "Value";
                        comboBox.SelectedValuePath = "Key";
                        comboBox.ItemsSource = comboItems;
                    }
                    else if (childNode.NodeType == XmlNodeType.Element && String.Equals(childNode.Name, "option"))
                    {
                        var refValue = childNode.Attributes["ref"].Value;
                        if (refValue != null)
                        {
                            var newElement = new LeafElements(childNode.ChildNodes, config);
                            idIndex[refValue] = newElement;
                            // The default variant's grid is shown, and its leaf beans become the
                            // initial items of the union value.
                            if (refValue == param.DefaultVariant)
                            {
                                externalFrame.Children.Add(newElement);
                                defaultItems = new ArrayItem();
                                foreach (var ui in newElement.Children)
                                {
                                    if (ui is ILeafElement)
                                        defaultItems.Add((ui as ILeafElement).Bean);
                                }
                            }
                            // Leaf beans of every option, hidden ones included, register this
                            // control as an observer, so an edit in any variant reaches
                            // OnValueChanged(bool).
                            foreach (var ui in newElement.Children)
                            {
                                if (ui is ILeafElement)
                                    (ui as ILeafElement).Bean.RegisterObserver(this);
                            }
                        }
                    }
                }
                if (comboBox != null)
                {
                    // Added after the loop, so the combo box follows the default grid among the
                    // frame's children.
                    externalFrame.Children.Add(comboBox);
                }
            }
            // Without a default grid, the union starts as an empty string under the default
            // variant.
            if(defaultItems != null)
                value = new UnionContainer(Config.ConstructBean(DxuId.Id, new UnionObject(param.DefaultVariant, defaultItems)));
            else
                value = new UnionContainer(Config.ConstructBean(DxuId.Id, new UnionObject(param.DefaultVariant, "")));
            // Registered so that changes coming from the container, such as an undo, reach
            // OnValueChanged with the new union object.
            value.RegisterListener(this);
        }

        private void FrameElement_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
        }

        #region API implementation
        public void ComboElement_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The selected id is expected to match an option ref; any other selection is ignored.
            if (idIndex.ContainsKey((string)comboBox.SelectedValue))
            {
                value.Value.Variant = (string)comboBox.SelectedValue;
                // Bean first takes the value from the new variant's leaves, so the previous
                // variant's value is not written into them.
                OnValueChanged((UnionObject)Bean.Value, false);
            }
        }

        public bool IsRevised
        {
            get
            {
                var returnValue= false;
                // Every option's grid counts, including those not shown.
                foreach (LeafElements childElements in idIndex.Values)
                {
                    if (childElements != null)
                        returnValue = returnValue || childElements.IsRevised;
                }
                return returnValue;
            }
        }

        public void ResetValue()
        {
            // Reset and undo are handled by the union container, which notifies this control
            // through OnValueChanged.
            if (idIndex != null)
                value.ResetValue();
        }

        public void UndoChanges()
        {
            if (idIndex != null)
                value.UndoChanges();
        }

        public string Note { get { return null; } }

        public void OnNoteChanged() { }

        public UI_Engine.Configuration Config { get { return _config; } }

        public void ClearValueAction() { }

        public BeanContainer BeanContainer { get { return value; } }

        /// <summary>
        /// Gathers leaf beans from the current variant's grid: two or more leaves store an
        /// ArrayItem of their beans, exactly one stores that bean's plain value (a single leaf
        /// holding 5 stores 5), and none leaves the stored value as it was. The current variant
        /// must be a key of idIndex.
        /// </summary>
        public Bean Bean
        {
            get
            {
                var items = new ArrayItem();
                foreach (var uiElement in idIndex[value.Value.Variant].Children)
                {
                    if (uiElement is ILeafElement)
                        items.Add((uiElement as ILeafElement).Bean);
                }
                if (items.Count > 1)
                    value.Value.Value = items;
                else if (items.Count == 1)
                    value.Value.Value = items[0].Value;
                return value.Bean;
            }
        }

        public UI_Engine.Param Param{get {
            // Reading Bean rewrites the union value from the current leaves, so this getter does
            // so as well.
            return Bean != null ? Bean.Param : null;
        }}

        public JustLabel LabelElement { get; set; }
        public bool CheckRules { get; set; }

        #endregion

        // ILeafElement implementation;

        // ChangeVariant checks the dictionary for the variant map of the UI, and changes it. If there is a combo box, available to reset the combo box also.
        public void ChangeVariant(string variant, long value)
        {
            // Does nothing when the variant is unknown or already current.
            if (idIndex.ContainsKey(variant) && !Equals(variant, this.value.Value.Variant))
            {
                LeafElements item = idIndex[variant];
                foreach (var uiElement in item.Children)
                {
                    var element = uiElement as ILeafElement;
                    if (uiElement != null && element is ComboElement)
                    {
                        DxuEnum dxuEnum = _config.Search.DxuEnumFromId(element.DxuId.Id);
                        if (dxuEnum != null)
                        {
                            // A negative value selects the enum's first value; only the first
                            // combo leaf with a known enum is set, since the loop breaks after it.
                            if (value < 0)
                                value = dxuEnum.GetFirstValue();
                            element.Bean.Value = new EnumValue(dxuEnum.GetValueLabel(value), value);
                            break;
                        }
                    }
                }
                externalFrame.Children.Clear();
                externalFrame.Children.Add(item); // This has to be the last step, because otherwise, for some reason, the combo does not pick up the new values.
                // Unlike the combo handler, this only sets the variant; no color, font or
                // dependency refresh follows.
                this.value.Value.Variant = variant;
            }
        }

        
        #region UIElement Interface
        public IDxuElement FindChild(string id)
        {
            // Grids are searched in dictionary order, hidden variants included, and the first
            // match wins; null when no grid has the id.
            foreach (LeafElements item in idIndex.Values)
            {
                IDxuElement element;
                if ((element = item.FindElementById(id)) != null)
                    return element;
            }
            return null;
        }
        #endregion

        #region BeanObserver methods

        /// <summary>
        /// A method used when the value is changed from a UndoAction. Hence the visible variant changes to show the element whose value is changed.
        /// </summary>
        /// <param name="newValue"></param>
        public void OnValueChanged(UnionObject newValue, bool isUndoAction)
        {
            // An unknown variant skips the swap and the copying, but color, font and dependencies
            // are still refreshed.
            if (idIndex.ContainsKey(newValue.Variant))
            {
                // Populating the current value of the bean 
                var item = idIndex[newValue.Variant];
                externalFrame.Children.Clear();
                externalFrame.Children.Add(item); // This has to be the last step, because otherwise, for some reason, the combo box does not pick up the new values.
                ICloneable cloneable = newValue;
                var copy = newValue;
                // The leaves are filled from a clone of the incoming union object, not from the
                // object itself.
                if (cloneable != null) copy = cloneable.Clone() as UnionObject;
                foreach (var uiElement in item.Children)
                {
                    if (uiElement is ILeafElement)
                    {
                        var uiLeaf = uiElement as ILeafElement;
                        // With an ArrayItem, each leaf takes the entry whose RefId equals its id,
                        // and leaves without a match keep their value: entries "a"=1 and "b"=2
                        // give leaf "a" 1 and leaf "b" 2. Otherwise every leaf gets the whole
                        // value.
                        if (copy != null && copy.Value is ArrayItem)
                        {
                            foreach (var containerValue in copy.Value as ArrayItem)
                            {
                                if (Equals(uiLeaf.DxuId.Id, containerValue.RefId))
                                {
                                    // The leaf's rules are paused only for the write and restored
                                    // right after; this control runs the dependency check once, at
                                    // the end.
                                    uiLeaf.CheckRules = false;
                                    uiLeaf.Bean.Value = containerValue.Value;
                                    uiLeaf.CheckRules = true;
                                }
                            }
                        }
                        else
                        {
                            uiLeaf.CheckRules = false;
                            uiLeaf.Bean.Value = copy.Value;
                            uiLeaf.CheckRules = true;
                        }
                    }
                }
            }
            UIHelper.CheckColor(this);
            UIHelper.CheckFont(this);
            if (CheckRules)
                _config.Dependency.CheckDependencies(this);
        }

        /// <summary>
        /// The observer callback for the leaf beans; it refreshes the display without changing the
        /// shown variant.
        /// </summary>
        public void OnValueChanged(bool isUndoAction)
        {
            UIHelper.CheckColor(this);
            UIHelper.CheckFont(this);
            if (CheckRules)
                _config.Dependency.CheckDependencies(this);
        }
        #endregion
    }
}
