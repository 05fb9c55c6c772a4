/*
 * A combo box bound to an enum parameter held as a long. Items come from the DxuEnum of the same
 * ref, each tagged with its enum value. The item matching the stored value is selected, or else
 * the first item with the value set to 0. Picking an item records an undo entry and writes the tag
 * back into the EnumContainer. OnValueChanged moves the selection to the item whose tag equals the
 * new value, handling both int and long tags.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;

namespace UI_Engine.UI
{
    class ComboElement : ComboBox, ILeafElement, IBranchElement, IDxuElement, ITrackable, ILableable, IValueChangeListener<long>
    {
        public DxuId DxuId { get; private set; }
        public JustLabel LabelElement { get; set; }
        readonly Configuration _config;
        readonly EnumContainer _value;
        readonly string _label;
        public string Label
        {
            get
            {
                return _label;
            }
        }

        private ComboElement(string reference, Configuration config, XmlNode node)
        {
            // Sets the DevExpress theme name to "None" on this control.
            this.SetValue(ThemeManager.ThemeNameProperty, "None");
            this.DxuId = new DxuId(reference, true);
            _config = config;
            this.VerticalAlignment = VerticalAlignment.Center;
            this.Margin = new Thickness(AppConsts.INDIVIDUAL_MARGIN);
            this.Padding = new Thickness(AppConsts.COMBO_INDIVIDUAL_PADDING);
            this.CheckRules = true;
            if (_config.Values.ContainsKey(DxuId.Id))
            {
                _value = new EnumContainer(_config.Values[DxuId.Id]);
            }
            else
            {
                // With a default value both long arguments are parsed from it; without one the
                // current value is 0 and Convert.ToInt64 of null also gives 0.
                Param param = _config.Search.ParamFromId(reference);


                if (param.Value != null)
                {
                    _value = new EnumContainer(new ObservableBean<long>(param, Convert.ToInt64(param.Value), Convert.ToInt64(param.Value)));
                }
                else
                {
                    _value = new EnumContainer(new ObservableBean<long>(param, 0, Convert.ToInt64(param.Value)));
                }
            }
            _label = _config.I18N.GetLabel(reference, Param.Label);
            // If the ref has no enum, the combo stays empty and only the value binding is set up.
            var currentEnum = _config.Search.DxuEnumFromId(reference);
            if (currentEnum != null)
            {
                bool hasSelection = false;
                foreach (DxuEnumElement ele in currentEnum.Get)
                {
                    ComboBoxItem comboBoxItem = new ComboBoxItem()
                    {
                        Content = ele.Label,
                        Tag = ele.Value
                    };
                    // Only the first enum element equal to the stored value is marked selected.
                    if (_value != null && !hasSelection && object.Equals(_value.IntegerValue, ele.Value))
                    {
                        comboBoxItem.IsSelected = true;
                        hasSelection = true;
                    }
                    Items.Add(comboBoxItem);
                }
                // No element matched, so the first item is shown and the value is written as 0.
                // The SelectionChanged handler is attached later, so none of this is recorded for
                // undo.
                if (!hasSelection)
                {
                    SelectedIndex = 0;
                    if (_value != null)
                    {
                        _value.Value = 0;
                    }
                }
            }
            bindValue();
        }

        public ComboElement(XmlNode node, Configuration config) : this(node.Attributes["ref"].Value, config, node)
        {
            this.Loaded += ComboElement_Loaded;
        }

        private void ComboElement_Loaded(object sender, RoutedEventArgs e)
        {
            if (CheckRules)
            {
                _config.Dependency.CheckDependencies(this);
            }
            this.OnNoteChanged();
        }

        void bindValue()
        {
            if (_value != null)
            {
                OnValueChanged(_value.IntegerValue, true);
                _value.RegisterListener(this);
                SelectionChanged += ComboElement_SelectionChanged;
            }
        }

        /// <summary>
        /// Int tags are compared with an int bean value and long tags with a long one, and nothing
        /// is recorded when they are equal; for example, tag 2L with a bean value of 2L returns
        /// without change. Any other mix of types records an undo entry and writes the tag cast to
        /// long.
        /// </summary>
        private void ComboElement_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_value != null)
            {
                if ((SelectedItem as ComboBoxItem).Tag is int && Bean.Value is int)
                {
                    if (!object.Equals((int)(SelectedItem as ComboBoxItem).Tag, (int)Bean.Value))
                    {
                        Config.ChangesHistory.AddToUndoStack(new Changeset(this, _value.Bean.Value));
                        _value.Value = (int)(SelectedItem as ComboBoxItem).Tag;
                        return;
                    }
                }
                else if ((SelectedItem as ComboBoxItem).Tag is long && Bean.Value is long)
                {
                    if (!object.Equals((long)(SelectedItem as ComboBoxItem).Tag, Bean.Value))
                    {
                        Config.ChangesHistory.AddToUndoStack(new Changeset(this, _value.Bean.Value));
                        _value.Value = (long)(SelectedItem as ComboBoxItem).Tag;
                        return;
                    }
                }
                else
                {
                    Config.ChangesHistory.AddToUndoStack(new Changeset(this, _value.Bean.Value));
                    _value.Value = (long)(SelectedItem as ComboBoxItem).Tag;
                }
            }
        }

        /// <summary>
        /// A long tag differing from the new value records the old tag unless this is an undo, then
        /// selects the first item whose int or long tag equals the new value. For example, shown
        /// tag 1L and new value 3 records 1 and selects the item tagged 3. Colour, font and
        /// dependency rules are refreshed even when the selection is unchanged.
        /// </summary>
        public void OnValueChanged(long newValue, bool isUndoAction)
        {
            ComboBoxItem curItem = SelectedItem as ComboBoxItem;
            if (curItem != null && curItem.Tag is long && (long)(curItem.Tag) != newValue)
            {
                if (!isUndoAction)
                {
                    Config.ChangesHistory.AddToUndoStack(new Changeset(this, (long)curItem.Tag));
                }
                foreach (ComboBoxItem item in this.Items)
                {
                    if (item.Tag is int && object.Equals((int)item.Tag, Convert.ToInt32(newValue)))
                    {
                        item.IsSelected = true;
                        break;
                    }
                    else if (item.Tag is long && object.Equals(((long)item.Tag), newValue))
                    {
                        item.IsSelected = true;
                        break;
                    }
                }
            }
            else if (curItem != null && curItem.Tag is int && ((int)curItem.Tag) != newValue)
            {
                if (!isUndoAction)
                {
                    Config.ChangesHistory.AddToUndoStack(new Changeset(this, (int)curItem.Tag));
                }
                foreach (ComboBoxItem item in this.Items)
                {
                    if (object.Equals((int)item.Tag, newValue))
                    {
                        item.IsSelected = true;
                        break;
                    }
                }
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
        public void OnValueChanged(long newValue)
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

        public bool CheckRules { get; set; }


        public Bean Bean
        {
            get { return (BeanContainer != null) ? BeanContainer.Bean : null; }
        }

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


        /// <summary>
        /// Clearing sets the stored integer to 0 through the container rather than changing the
        /// selection directly.
        /// </summary>
        public void ClearValueAction()
        {
            _value.IntegerValue = 0;
        }
    }
}
