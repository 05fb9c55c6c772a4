/*
 * A combo box that edits a union value: a variant name paired with a value from the enum that this
 * variant refers to. The constructor builds one list of items per variant, tags each item with the
 * UnionObject it stands for, and caches the lists in comboItems by variant name; Items shows only
 * the current variant's list. A pick goes through the selection handler, which records undo and
 * writes the container. Value changes come back through OnValueChanged, which reloads the items
 * and rechecks colors, fonts and dependencies. ChangeVariant switches to another variant's list
 * and picks a valid value in its enum.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Core;
using UI_Engine.UI;
using System.Xml;

namespace UI_Engine.SchemaV2
{
    class UnionCombo : ComboBox, ILeafElement, IValueChangeListener<UnionObject>
    {
        private readonly Configuration _config;
        /// <summary>
        /// Holds the bean being edited; all three constructor branches set it, so it is not null
        /// afterwards.
        /// </summary>
        private readonly UnionContainer _value;
        private readonly string _label;
        /// <summary>
        /// The param cast to the SchemaV2 Param, which carries possibleVariants and DefaultVariant.
        /// </summary>
        private readonly Param unionParam;

        public UnionCombo(string reference, Configuration config)
        {
            SetValue(ThemeManager.ThemeNameProperty, "None");
            DxuId = new DxuId(reference, true);
            _config = config;
            VerticalAlignment = VerticalAlignment.Center;
            Margin = new Thickness(5);
            Padding = new Thickness(3);
            CheckRules = true;

            var param = _config.Search.ParamFromId(reference);

            // A value stored in the configuration is edited in place. Otherwise the param's Value
            // is parsed as a long, so a non-numeric param value throws here. With no value, the
            // variant is empty and the enum value is 0.
            if (_config.Values.ContainsKey(reference))
            {
                _value = new UnionContainer(_config.Values[reference]);
            }
            else if (param.Value != null)
            {
                // The value and the original both hold the same enum number, under an empty
                // variant name.
                _value = new UnionContainer(new ObservableBean<UnionObject>(param, new UnionObject("", new EnumValue("", long.Parse(param.Value))), new UnionObject("", new EnumValue("", long.Parse(param.Value)))));
            }
            else
            {
                _value = new UnionContainer(new ObservableBean<UnionObject>(param, new UnionObject("", new EnumValue("", 0)), new UnionObject("", new EnumValue("", 0))));
            }

            _label = _config.I18N.GetLabel(param.Id, Param.Label);

            unionParam = param as Param;

            // Each variant ref is looked up as an enum. Its labels become items only if
            // possibleVariants holds the ref, and the ref's entry there, the variant name, goes
            // into each item's tag.
            foreach (var item in param.VariantRefs)
            {
                var enumRef = _config.Search.DxuEnumFromId(item);

                List<ComboBoxItem> items = new List<ComboBoxItem>();

                if (enumRef != null)
                {
                    bool selected = false;
                    foreach (var label in enumRef.Get)
                    {

                        if (unionParam is not null && unionParam.possibleVariants.ContainsKey(item))
                        {
                            var comboItem = new ComboBoxItem()
                            {
                                Content = label.Label,
                                Tag = new UnionObject(unionParam.possibleVariants[item], new EnumValue(label.Label, label.Value)),
                                HorizontalContentAlignment = HorizontalAlignment.Left,
                                VerticalContentAlignment = VerticalAlignment.Center,
                            };
                            // At first only the default variant's items are shown; the other lists
                            // wait in comboItems.
                            if (string.Equals(unionParam.possibleVariants[item], param.DefaultVariant))
                            {
                                Items.Add(comboItem);
                            }
                            // A stored value is kept. The selected flag stops a second label with
                            // the same value from being selected as well.
                            if (_value != null && !selected && !_config.Values.ContainsKey(reference) && param.Value != null && Equals(long.Parse(param.Value), label.Value) && string.Equals(unionParam.possibleVariants[item], param.DefaultVariant))
                            {
                                _value.Value = new UnionObject(unionParam.possibleVariants[item], new EnumValue(label.Label, label.Value));
                                comboItem.IsSelected = true;
                                selected = true;
                            }

                            items.Add(comboItem);
                        }
                    }
                }

                // A variant whose enum is not found still gets an empty list, so ChangeValue can
                // switch to it and empty the box.
                comboItems[unionParam.possibleVariants[item]] = items;
            }
            // The listener and the selection handler are wired only after all the lists exist.
            bindValue();

            Loaded += ComboElement_Loaded;
        }

        /// <summary>
        /// The ref attribute of the XML node names the param.
        /// </summary>
        public UnionCombo(XmlNode node, Configuration config) : this(node.Attributes["ref"].Value, config) { }

        /// <summary>
        /// Once the control is loaded, dependencies are checked again and the tooltip shows the
        /// current note.
        /// </summary>
        private void ComboElement_Loaded(object sender, RoutedEventArgs e)
        {
            if (CheckRules)
            {
                _config.Dependency.CheckDependencies(this);
            }
            OnNoteChanged();
        }

        /// <summary>
        /// The first OnValueChanged passes true, so nothing goes on the undo stack.
        /// SelectionChanged is hooked only after it, so the selection made while syncing does not
        /// run the handler.
        /// </summary>
        private void bindValue()
        {
            if (_value != null)
            {
                OnValueChanged(_value.Value, true);
                _value.RegisterListener(this);

                SelectionChanged += ComboElement_SelectionChanged;
            }
        }

        private void ComboElement_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_value != null)
            {
                var selectedItem = SelectedItem as ComboBoxItem;

                if (selectedItem != null)
                {
                    var item = selectedItem.Tag as UnionObject;
                    // Bean is the container's bean, so current is the stored value before this
                    // pick.
                    var current = Bean.Value as UnionObject;

                    if (item != null && current != null)
                    {
                        var currentObject = current.Value as EnumValue;
                        var itemObject = item.Value as EnumValue;
                        // Only the enum numbers are compared, so picking an item whose number
                        // equals the stored one records and writes nothing.
                        if (currentObject != null && itemObject != null && !Equals(currentObject.value, itemObject.value))
                        {
                            // The changeset takes the old value, which is read before the
                            // container is written.
                            Config.ChangesHistory.AddToUndoStack(new Changeset(this, _value.Bean.Value));
                            _value.Value = item;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing when the variant is unchanged. A value of -1 means reuse the param's own
        /// value, if it has one; a value that is negative or has no label falls back to the first
        /// value of the new enum.
        /// </summary>
        public void ChangeVariant(string newVariant, long value)
        {
            if (!string.Equals(newVariant, _value.Value.Variant))
            {
                // The variant comes by name; its enum is found by the variant's ref.
                var dxuEnum = _config.Search.DxuEnumFromId(unionParam.possibleVariants.FirstOrDefault(x => x.Value == newVariant).Key);

                if (dxuEnum == null)
                {
                    return;
                }

                // Example: ChangeVariant("b", -1) with param value "2" looks up label 2 in b's
                // enum; if 2 has no label there, the enum's first value and its label are used
                // instead.
                if (value == -1 && unionParam.Value != null)
                {
                    value = long.Parse(unionParam.Value);
                }

                string label = dxuEnum.GetValueLabel(value);

                if (value < 0 || string.IsNullOrWhiteSpace(label))
                {
                    value = dxuEnum.GetFirstValue();
                    label = dxuEnum.GetValueLabel(value);
                }

                _value.Value = new UnionObject(newVariant, new EnumValue(label, value));

                // The container is written before ChangeValue, which reads the new variant from it
                // to pick the list.
                ChangeValue();
            }
        }

        /// <summary>
        /// Replaces Items with the cached list of the current variant and selects the item with the
        /// same enum number; an unknown variant leaves the box as it is. The same ComboBoxItem
        /// objects are reused each time a variant comes back.
        /// </summary>
        private void ChangeValue()
        {
            if (comboItems.ContainsKey(_value.Value.Variant))
            {
                Items.Clear();

                foreach (var item in comboItems[_value.Value.Variant])
                {
                    Items.Add(item);
                    if(item.Tag is UnionObject && (item.Tag as UnionObject).Value is EnumValue && _value.Value.Value is EnumValue 
                        && ((item.Tag as UnionObject).Value as EnumValue).value == (_value.Value.Value as EnumValue).value)
                    {
                        item.IsSelected = true;
                    }
                }
            }
        }

        #region IValueChangeListener
        public void OnValueChanged(UnionObject newValue, bool isUndoAction)
        {
            var selected = SelectedItem as ComboBoxItem;
            var enumVal = newValue.Value as EnumValue;
            if (selected is not null && selected.Tag is UnionObject && enumVal is not null)
            {
                // Undo is recorded only when the new value differs from the one still selected,
                // as the selection handler has already recorded a pick; undo replays pass true and
                // record nothing.
                if (!isUndoAction && !enumVal.Equals((selected.Tag as UnionObject).Value))
                {
                    Config.ChangesHistory.AddToUndoStack(new Changeset(this, selected.Tag));
                }

                ChangeValue();
            }
            else if (enumVal is not null)
            {
                // With nothing selected, the list is still reloaded to match the new value.
                ChangeValue();
            }
            
            UIHelper.CheckColor(this);
            UIHelper.CheckFont(this);

            // Setting CheckRules to false skips dependency checks for this control.
            if (CheckRules)
            {
                _config.Dependency.CheckDependencies(this);
            }
        }
        /// <summary>
        /// Passes false for the undo flag, so a differing value may be recorded on the undo stack.
        /// </summary>
        public void OnValueChanged(UnionObject newValue)
        {
            OnValueChanged(newValue, false);
        }
        #endregion

        #region ILeafElement
        /// <summary>
        /// Param, Bean and BeanContainer all come from the container, and IsRevised, ResetValue and
        /// UndoChanges act on it.
        /// </summary>
        public UI_Engine.Param Param => Bean?.Param;

        public BeanContainer BeanContainer => _value;
        public Bean Bean => BeanContainer?.Bean;

        public bool IsRevised => BeanContainer.IsRevised;

        public void ResetValue()
        {
            BeanContainer.ResetValue();
        }

        public void UndoChanges()
        {
            BeanContainer.UndoChanges();
        }
        #endregion

        #region notes

        /// <summary>
        /// The note is looked up by this control's id; when there is none, the tooltip is cleared.
        /// </summary>
        public string Note => (_config.Notes.ContainsKey(DxuId.Id)) ? _config.Notes[DxuId.Id] : null;

        public void OnNoteChanged()
        {
            ToolTip = Note;
        }
        #endregion
        public UI_Engine.Configuration Config => _config;

        public bool CheckRules { get; set; }

        public DxuId DxuId { get; private set; }
        public JustLabel LabelElement { get; set; }

        public void ClearValueAction()
        {
            // A new union object of the same variant with the enum value 0, so the shared item tags
            // stay as they are.
            _value.Value = new UnionObject(_value.Value.Variant, new EnumValue("", 0));
        }

        public string Label => _label;
        /// <summary>
        /// Item lists per variant name, filled once in the constructor.
        /// </summary>
        readonly Dictionary<string, List<ComboBoxItem> > comboItems = new Dictionary<string, List<ComboBoxItem>>();
    }
}
