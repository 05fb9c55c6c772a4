/*
 * Builds a control that shows one of several panels of child elements, chosen by which member of a
 * union parameter is picked in its combo box. The constructor first indexes every "accord" child
 * of the XML node into a LeafElements panel keyed by its ref. It then fills the combo with one
 * item per union member and selects the one matching the stored grouped value, or else the first.
 * Picking an item records an undo changeset, writes the member into the GroupedIntegerContainer
 * and swaps the panel shown in viewGrid. When the shown member is a BinHexParam, a
 * special-character picker is appended to the panel and writes the chosen character's label into
 * the matching edit element.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using UI_Engine.CustomControls;

namespace UI_Engine.UI
{
    class AccordionElement : Accordion, ILeafElement, IBranchElement, IDxuElement, ITrackable, ILableable, IValueChangeListener<GroupedObject>
    {
        /// <summary>
        /// Becomes true once an item matching the stored variant has been selected, so at most one
        /// item is marked selected even if several tags share that VarientRef.
        /// </summary>
        readonly bool hasSelection;
        DxuUnion unionParam;
        /// <summary>
        /// Id of the panel currently shown when its param is a BinHexParam, otherwise null; the
        /// special-character handler does nothing while it is null.
        /// </summary>
        string specialCharRef;

        public DxuId DxuId { get; private set; }
        public JustLabel LabelElement { get; set; }
        readonly Configuration _config;
        readonly GroupedIntegerContainer _value;
        readonly string _label;
        public string Label
        {
            get
            {
                return _label;
            }
        }

        /// <summary>
        /// Keyed by each accord's ref attribute; Dictionary.Add throws if two accords share a ref.
        /// </summary>
        internal readonly Dictionary<string, LeafElements> accords = new Dictionary<string, LeafElements>();
        readonly ComboBox specialCharCombo = new ComboBox();
        readonly JustLabel specialCharText = new JustLabel() { Text = "Add Special" };
        /// <summary>
        /// The accords are indexed before the combo is filled because SetViewGridContent looks the
        /// selected variant up in them. The value comes from the shared configuration values when
        /// one exists for this id, otherwise from a new grouped integer with no group set.
        /// </summary>
        private AccordionElement(string reference, Configuration config, System.Xml.XmlNode node)
            : base(config)
        {
            this.DxuId = new DxuId(reference, true);

            _config = config;
            VerticalAlignment = VerticalAlignment.Center;
            this.Margin = new Thickness(AppConsts.INDIVIDUAL_MARGIN);
            this.Padding = new Thickness(AppConsts.INDIVIDUAL_PADDING);
            this.CheckRules = true;

            // May be null, in which case no combo items are created and no panel is shown.
            unionParam = _config.Search.DxuUnionFromId(reference);

            InitSpecialCharacters();
            IndexAccords(node);

            if (_config.Values.ContainsKey(DxuId.Id))
            {
                _value = new GroupedIntegerContainer(_config.Values[DxuId.Id]);
            }
            else
            {
                _value = new GroupedIntegerContainer(new ObservableGroupedInteger(_config.Search.ParamFromId(reference), null));
            }
            _label = _config.I18N.GetLabel(reference, Param.Label);

            if (unionParam != null && unionParam.paramElements.Count != 0)
            {
                foreach (Param param in unionParam.paramElements)
                {
                    // Every union member must resolve to a param, otherwise the whole control
                    // fails with an InvalidXmlException naming the member's ref.
                    if ((Config.Search.ParamFromId(param.Id)) == null)
                    {
                        throw new InvalidXmlException(string.Format("Param not found: {0}", param.Ref));
                    }
                    GroupedObject tag = new GroupedObject(param.Id, null);
                    ComboGroupItem item = new ComboGroupItem()
                    {
                        Name = param.Label,
                        Tag = tag
                    };

                    if (!hasSelection && string.Equals(_value.Value.VarientRef, tag.VarientRef))
                    {
                        item.IsSelected = true;
                        hasSelection = true;
                    }
                    comboBox.Items.Add(item);
                    if (item.IsSelected) comboBox.SelectedItem = item;
                }

                // No stored variant matched, so the first member becomes both the stored value and
                // the selection; the SelectionChanged handler is not attached yet, so this adds no
                // undo entry.
                if (!hasSelection)
                {
                    if (_value != null)
                    {
                        _value.Value = (comboBox.Items[0] as ComboGroupItem).Tag;
                    }
                    comboBox.SelectedIndex = 0;
                }
                SetViewGridContent(_value.Value.VarientRef);
            }
            // Runs last so that the selection set above is not reported as a user change.
            bindValue();
        }

        private void InitSpecialCharacters()
        {
            specialCharText.Margin = new Thickness(AppConsts.INDIVIDUAL_MARGIN);
            specialCharText.Padding = new Thickness(AppConsts.INDIVIDUAL_PADDING);
            specialCharCombo.Margin = new Thickness(AppConsts.INDIVIDUAL_MARGIN);
            specialCharCombo.Padding = new Thickness(AppConsts.INDIVIDUAL_PADDING);
            specialCharCombo.DisplayMemberPath = "Label";
            specialCharCombo.SelectedValuePath = "Value";
            specialCharCombo.ItemsSource = SpecialCharacter.getSpecialCharacters();
            specialCharCombo.SelectionChanged += specialCharCombo_SelectionChanged;
        }

        /// <summary>
        /// Looks in the panel keyed by specialCharRef for the edit element whose id equals
        /// specialCharRef and replaces its text with the chosen character's label, stopping at the
        /// first match. specialCharRef is always a key of accords here because SetViewGridContent
        /// only sets it after finding that key.
        /// </summary>
        private void specialCharCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (specialCharRef != null)
            {
                SpecialCharacter selectedSpecialChar = specialCharCombo.SelectedItem as SpecialCharacter;
                if (selectedSpecialChar != null)
                {
                    foreach (UIElement ele in accords[specialCharRef].Children)
                    {
                        IDxuElement dxuElement = ele as IDxuElement;
                        EditElement editElement = dxuElement as EditElement;
                        if (editElement != null && editElement.DxuId.Id.Equals(specialCharRef))
                        {
                            editElement.Text = selectedSpecialChar.Label;
                            return;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// The ref comes from the node's "ref" attribute. Dependency rules and the tooltip are
        /// applied on Loaded, once the control is part of the visual tree.
        /// </summary>
        public AccordionElement(System.Xml.XmlNode node, Configuration config) : this(node.Attributes["ref"].Value, config, node)
        {
            this.Loaded += AccordionElement_Loaded;
        }

        /// <summary>
        /// Only child nodes that have children of their own and are named "accord" are indexed;
        /// each of their children is added to a fresh LeafElements through AddElement. Other nodes
        /// are skipped.
        /// </summary>
        private void IndexAccords(System.Xml.XmlNode node)
        {
            foreach (System.Xml.XmlNode item in node.ChildNodes)
            {
                if (item.HasChildNodes)
                {
                    System.Xml.XmlAttribute key = item.Attributes["ref"];
                    LeafElements accord = new LeafElements();
                    switch (item.Name)
                    {
                        case "accord":
                            foreach (System.Xml.XmlNode child in item.ChildNodes)
                            {
                                accord.AddElement(child, Config);
                            }
                            this.accords.Add(key.Value, accord);
                            break;
                    }
                }
            }
        }

        private void AccordionElement_Loaded(object sender, RoutedEventArgs e)
        {
            if (CheckRules)
            {
                _config.Dependency.CheckDependencies(this);
            }
            this.OnNoteChanged();
        }

        /// <summary>
        /// Pushes the current value through OnValueChanged as an undo action so no changeset is
        /// recorded, then listens for later changes from the container and from the combo.
        /// </summary>
        void bindValue()
        {
            if (_value != null)
            {
                OnValueChanged(_value.Value, true);
                _value.RegisterListener(this);
                comboBox.SelectionChanged += AccordionElement_SelectionChanged;
            }
        }

        private void AccordionElement_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_value != null)
            {
                // The changeset holds the bean's value from before the new tag is written, so undo
                // restores the previous member.
                Config.ChangesHistory.AddToUndoStack(new Changeset(this, _value.Bean.Value));
                _value.Value = (comboBox.SelectedItem as ComboGroupItem).Tag;
                SetViewGridContent(_value.Value.VarientRef);
            }
        }

        /// <summary>
        /// Callers pass the stored variant ref, so the id and _value.Value.VarientRef name the same
        /// panel. If no panel exists for it, the grid keeps whatever it showed before. For example,
        /// picking a member whose param is a BinHexParam clears the grid, sets specialCharRef to
        /// that id and adds the picker and its caption to that panel.
        /// </summary>
        void SetViewGridContent(string id)
        {
            if (accords.ContainsKey(_value.Value.VarientRef))
            {
                viewGrid.Children.Clear();
                Param param = Config.Search.ParamFromId(id);
                LeafElements accord = this.accords[_value.Value.VarientRef];
                if (accord != null)
                {
                    if (param.Type == ParamType.BinHexParam)
                    {
                        specialCharRef = id;
                        accord.AddElement(specialCharCombo, specialCharText);
                    }
                    else
                    {
                        specialCharRef = null;
                    }

                    viewGrid.Children.Add(accord);
                }
            }
        }

        /// <summary>
        /// Records an undo entry holding the combo's shown tag only when this is not an undo action
        /// and that tag differs from the new value; the selection itself is not moved here. Colour,
        /// font and dependency rules are refreshed in every case.
        /// </summary>
        public void OnValueChanged(GroupedObject newValue, bool isUndoAction)
        {
            if (!isUndoAction && comboBox.SelectedItem is ComboGroupItem shown && !Equals(shown.Tag, newValue))
            {
                Config.ChangesHistory.AddToUndoStack(new Changeset(this, shown.Tag));
            }
            UIHelper.CheckColor(this);
            UIHelper.CheckFont(this);
            if (CheckRules)
            {
                _config.Dependency.CheckDependencies(this);
            }
        }

        /// <summary>
        /// Changes reported by the container count as ordinary changes and may be recorded for
        /// undo.
        /// </summary>
        public void OnValueChanged(GroupedObject newValue)
        {
            OnValueChanged(newValue, false);
        }

        public Param Param
        {
            get { return (Bean != null) ? Bean.Param : default(Param); }
        }

        public BeanContainer BeanContainer
        {
            get { return _value; }
        }

        public Bean Bean
        {
            get { return (BeanContainer != null) ? BeanContainer.Bean : null; }
        }

        public bool CheckRules { get; set; }

        public bool IsRevised
        {
            get
            {
                return this.BeanContainer.IsRevised;
            }
        }

        public void ResetValue()
        {
            this.BeanContainer.ResetValue();
        }

        public void UndoChanges()
        {
            this.BeanContainer.UndoChanges();
        }
        /// <summary>
        /// Null when the configuration holds no note for this id, which leaves the tooltip empty.
        /// </summary>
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
            this.ToolTip = this.Note;
        }


        public Configuration Config
        {
            get
            {
                return _config;
            }
        }


        public void ClearValueAction()
        {
        }
    }
}
