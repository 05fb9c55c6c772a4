/*
 * A grouped combo box bound to one parameter's value, held in a GroupedIntegerContainer. The
 * private constructor takes the stored value from the configuration, or builds a default from the
 * parameter's first variant. It then fills the list from the parameter's union: one item per enum
 * value grouped under its enum, or one item per member parameter. bindValue pushes the current
 * value into the selection, then listens both to the container and to SelectionChanged, so edits
 * flow both ways and land on the undo stack. Rule checks run on load and after every value change
 * while CheckRules is true.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Data;
using System.Xml;
using UI_Engine.CustomControls;
using UI_Engine.SchemaV2;
using System.Windows.Controls;


namespace UI_Engine.UI
{
    class GroupComboElement : GroupComboBox, ILeafElement, IBranchElement, IDxuElement, ITrackable, ILableable, IValueChangeListener<GroupedObject>
    {
        private readonly Configuration _config;
        private readonly GroupedIntegerContainer _value;
        private readonly string _label;

        /// <summary>
        /// Holds the grouped items only in the enum case; for member parameters the items go
        /// straight into Items and this stays null.
        /// </summary>
        private List<ComboGroupItem> items;

      public  DxuId DxuId { get; private set; }
        public JustLabel LabelElement { get; set; }

        public string Label { get { return _label; } }
        private GroupComboElement(string reference, Configuration config)
        {
            DxuId = new DxuId(reference, true);
            _config = config;
            VerticalAlignment = VerticalAlignment.Center;
            Margin = new Thickness(AppConsts.INDIVIDUAL_MARGIN);
            Padding = new Thickness(AppConsts.INDIVIDUAL_PADDING);
            

            // Set first so the OnValueChanged call made from bindValue at the end of this
            // constructor already runs dependency checks.
            CheckRules = true;

            DxuUnion union = _config.Search.DxuUnionFromId(reference);
            // A stored value wins. Otherwise the default pairs the parameter's DefaultVariant, or
            // its first variant ref when none is set, with that variant's first enum value cast to
            // int.
            if (_config.Values.ContainsKey(DxuId.Id))
            {
                _value = new GroupedIntegerContainer(_config.Values[DxuId.Id]);
            }
            else
            {
                Param parameter = _config.Search.ParamFromId(reference);
                string firstReference = parameter.DefaultVariant ?? parameter.VariantRefs[0];
                _value = new GroupedIntegerContainer(
                    new ObservableGroupedInteger(parameter,
                    new GroupedObject(firstReference, (int)_config.Search.DxuEnumFromId(firstReference).GetFirstValue())));
            }



            _label = _config.I18N.GetLabel(reference, Param.Label);
           
            // With no union the combo stays empty, but the value is still bound below.
            if (union != null)
            {

                if (union.enumElements.Count != 0)
                {
                    // The selected flag ensures only the first item whose tag equals the current
                    // value is marked, even if a later one also matches.
                    bool selected = false;
                    items = new List<ComboGroupItem>();
                    foreach (DxuEnum Paramenum in union.Get)
                    {
                        foreach (DxuEnumElement enumelemnt in Paramenum.Get)
                        {
                            // Union values hold an int, as the reader and the param default give it.
                            GroupedObject tag = new GroupedObject(Paramenum.Id, (int)enumelemnt.Value);
                            // All items of one enum share the group name looked up for that enum's
                            // id.
                            string groupname = Config.I18N.GetLabel(Paramenum.Id, Paramenum.Id);
                            ComboGroupItem comboitem = new ComboGroupItem() { Name = enumelemnt.Label, Group = groupname, Tag = tag };
                            if (!selected && object.Equals(_value.Value, tag))
                            {
                                comboitem.IsSelected = true;
                                selected = true;
                            }
                            items.Add(comboitem);
                        }
                    }
                    // When no item matches, the value moves to the first item's tag and index 0 is
                    // selected. For example, a stored value whose variant is not in this union
                    // falls back to the first listed value.
                    if (!selected)
                    {
                        if (_value != null)
                        {
                            _value.Value = items[0].Tag;
                        }
                        SelectedIndex = 0;
                    }

                    // Grouping the view by each item's Group property is what makes the combo show
                    // enum headers.
                    ListCollectionView list = new ListCollectionView(items);
                    list.GroupDescriptions.Add(new PropertyGroupDescription("Group"));

                    ItemsSource = list;


                    // SelectionChanged is not subscribed yet, so this initial selection adds
                    // nothing to the undo stack.
                    foreach (ComboGroupItem comboitem in items)
                    {
                        if (comboitem.IsSelected)
                        {
                            SelectedItem = comboitem;
                            break;
                        }
                    }
                }
                else
                {
                    foreach (Param parameter in union.paramElements)
                    {
                        Param memberParam;
                        // A SchemaV1 union holds references that must be resolved through Search;
                        // other unions already hold the full Param.
                        if (union is SchemaV1.DxuUnion)
                        {
                            memberParam = Config.Search.ParamFromId(parameter.Id);
                        }
                        else
                        {
                            memberParam = parameter;
                        }

                        if (memberParam == null)
                        {
                            // An unresolved member parameter aborts construction with
                            // InvalidXmlException.
                            throw new InvalidXmlException(string.Format("Param not found: {0}", parameter.Ref));
                        }
                        // Here the tag carries the member Param itself rather than an int value.
                        GroupedObject tag = new GroupedObject(parameter.Id, memberParam);
                        ComboGroupItem comboitem = new ComboGroupItem() { Name = parameter.Label, Tag = tag };
                        Items.Add(comboitem);

                    }
                }
            }
            // Must run last, after the items exist, so the initial OnValueChanged can find and
            // select the matching item.
            bindValue();
        }
        public GroupComboElement(XmlNode node, Configuration config)
            : this(node.Attributes["ref"].Value, config)
        {
            // Only the XML constructor subscribes to Loaded; there dependencies are checked again
            // and the note applied once the combo is in the tree.
            Loaded += GroupComboElement_Loaded;
        }

        private void GroupComboElement_Loaded(object sender, RoutedEventArgs e)
        {
            if (CheckRules)
            {
                _config.Dependency.CheckDependencies(this);
            }

            OnNoteChanged();





        }

        private void bindValue()
        {
            if (_value != null)
            {
                // Passing true keeps this initial sync off the undo stack. The listener and
                // handler are attached only afterwards, so the sync is not echoed back into the
                // container.
                OnValueChanged(_value.Value, true);
                _value.RegisterListener(this);
                SelectionChanged += GroupComboElement_SelectionChanged;
            }

           
        }

        void GroupComboElement_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Records the container's previous bean value before writing the new tag. Both steps
            // are skipped when the chosen tag already equals the value, as happens when
            // OnValueChanged sets SelectedItem itself.
            if (_value != null && !Equals((SelectedItem as ComboGroupItem).Tag, _value.Value))
            {
                Config.ChangesHistory.AddToUndoStack(new Changeset(this, _value.Bean.Value));
                _value.Value = (SelectedItem as ComboGroupItem).Tag;
            }
        }

        #region IValueChangeListener<GroupedObject>

        /// <summary>
        /// Reached from the container and from bindValue; isUndoAction true skips pushing the
        /// currently shown tag as an undo changeset.
        /// </summary>
        public void OnValueChanged(GroupedObject newValue, bool isUndoAction)
        {
            ComboGroupItem comboGroupItem = SelectedItem as ComboGroupItem;
            // A user pick is already recorded by the selection handler. When the container reports
            // it back, the shown tag equals newValue, so it is not recorded twice; only changes
            // made elsewhere are pushed here.
            if (!isUndoAction && comboGroupItem != null && !Equals(comboGroupItem.Tag, newValue))
            {
                Config.ChangesHistory.AddToUndoStack(new Changeset(this, comboGroupItem.Tag));
            }

            // The selection is changed only when none is shown or it differs from the new value;
            // without this check the selection handler would loop back into the container.
            if (comboGroupItem == null || !Equals(comboGroupItem.Tag, newValue))
            {
                // Every item whose tag matches is flagged and made SelectedItem, so with several
                // matches the last one stays selected.
                foreach (ComboGroupItem item in Items)
                {
                    if (Equals(item.Tag, newValue))
                    {
                        item.IsSelected = true;
                        SelectedItem = item;

                    }
                }
            }
            // Colour and font are refreshed after every value change, whether or not the selection
            // moved.
            UIHelper.CheckColor(this);
            UIHelper.CheckFont(this);


            if (CheckRules)
            {

                _config.Dependency.CheckDependencies(this);
            }
        }

        /// <summary>
        /// Container notifications are treated as ordinary edits and may add an undo entry.
        /// </summary>
        public void OnValueChanged(GroupedObject newValue)
        {
            
                OnValueChanged(newValue, false);

           
        }

        #endregion
        #region ILeafElement

        /// <summary>
        /// Null while there is no bean.
        /// </summary>
        public Param Param
        {
            get
            {
                if (Bean != null)
                {
                    return Bean.Param;
                }
                return null;
            }
        }





    

        public BeanContainer BeanContainer
        {
            get { return _value; }
        }

        public bool CheckRules
        {
            get;
            set;
        }


        #endregion
        #region IDxuElement
        public Bean Bean
        {
            get
            {
                if (BeanContainer != null)
                {
                    return BeanContainer.Bean;
                }
                return null;
            }
        }

        #endregion
       
        #region ITrackable

        public bool IsRevised
        {
            get { return BeanContainer.IsRevised; }
        }

        public void ResetValue()
        {
            BeanContainer.ResetValue();
        }

        public void UndoChanges()
        {
            BeanContainer.UndoChanges();
        }

        #endregion
        #region IDxuElement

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
