using System;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Core;
using UI_Engine.SchemaV2;
using System.Xml;
using UI_Engine.UI;

namespace UI_Engine.SchemaV2
{
    /// <summary>
    /// Drop-down leaf element bound to an enum parameter. Its bean is shared through Config.Values
    /// under the reference, so other elements on the same id see the same value.
    /// </summary>
    class ComboElement : ComboBox, ILeafElement, IValueChangeListener<EnumValue>
    {
        private readonly Configuration _config;
        private readonly EnumContainer _value;
        private readonly string _label;
        #region Implementaion Fields
        public DxuId DxuId { get; private set; }
        public JustLabel LabelElement { get; set; }
        public string Label { get { return _label; } }
        #endregion
        public ComboElement(string reference, Configuration config)
        {
            // This line disables DevExpress theme stylings.
            this.SetValue(DevExpress.Xpf.Core.ThemeManager.ThemeNameProperty, "None");

            // Setting up initial implementing fields.
            DxuId = new DxuId(reference, true);
            _config = config;

            // These lines set inherited UI properties from eventual Parent.
            this.VerticalAlignment = VerticalAlignment.Center;
            this.Margin = new Thickness(5);
            this.Padding = new Thickness(3);

            // When the element and its parent are loaded in memory.
            CheckRules = true;

            // Get Param Node associated to this ComboBox.
            UI_Engine.Param par = _config.Search.ParamFromId(reference);

            // Get Enum Part of the Param.
            DxuEnum dxuEnum = _config.Search.DxuEnumFromId(par.Ref);

            long CurrentId = 0; // Param ID.
            // TryParse leaves CurrentId at 0 when par.Value is not an integer, so a value like
            // "abc" selects the item whose value is 0, if there is one.
            long.TryParse(par.Value, out CurrentId); // Saving current ID 

            // With no enum found the label is empty, and the combo box below stays without items.
            string curLabel = dxuEnum != null ? dxuEnum.GetValueLabel(CurrentId) : "";

            /**
             * Has this Param already have a Value stored in Configuration ?
             * - If yes retrieve and use it
             * - Else create a new Bean using the current Enum Value.
             */
            if (_config.Values.ContainsKey(reference))
            {
                // A value already stored in the Configuration takes precedence over the
                // parameter's own value.
                _value = new EnumContainer(_config.Values[reference]);
                // CurrentId is replaced so that the preselected item follows the stored bean
                // rather than par.Value.
                CurrentId = ((_config.Values[reference].Value as EnumValue).value);
            }
            else
            {
                // Both value arguments are built from the parameter's current ID and label.
                ObservableBean<EnumValue> currentValue = new ObservableBean<EnumValue>(par, new EnumValue(curLabel, CurrentId), new EnumValue(curLabel, CurrentId));
                _value = new EnumContainer(currentValue);

                // This line assures that _value is added for further checking in Config.
                _config.Values[reference] = currentValue;
            }

            // Populating the ComboBox.
            if (dxuEnum != null)
            {
                bool bElementIsSet = false;

                foreach (DxuEnumElement element in dxuEnum.Get)
                {
                    ComboBoxItem item = new ComboBoxItem()
                    {
                        Content = element.Label,
                        Tag = new EnumValue(element.Label, element.Value),
                        HorizontalContentAlignment = HorizontalAlignment.Left,
                        VerticalContentAlignment = VerticalAlignment.Center
                    };

                    // Only the first item whose value equals CurrentId gets selected; later
                    // duplicates stay unselected.
                    if (!bElementIsSet && CurrentId == element.Value)
                    {
                        // Selecting here happens before bindValue attaches SelectionChanged, so
                        // the initial selection records no undo entry.
                        item.IsSelected = true;
                        bElementIsSet = true;
                    }
                    this.Items.Add(item);
                }                                            
            }

            // Setting element label
            _label = _config.I18N.GetLabel(par.Id, this.Param.Label);

            // Button interaction.
            bindValue();

            // Rules checks.
            Loaded += ComboElement_Loaded;
        }

        /*
         * Standard class constructor. Called directly via UI_Schema class.
         * 
         */
        public ComboElement(XmlNode node, Configuration config) : this(node.Attributes["ref"].Value, config)
        {
        }

        #region Events
        /// <summary>
        /// Unlike the other leaf elements, this handler checks dependencies without looking at
        /// CheckRules.
        /// </summary>
        private void ComboElement_Loaded(object sender, RoutedEventArgs e)
        {
            _config.Dependency.CheckDependencies(this);
            OnNoteChanged();
        }
        #endregion
        #region ValueChanged handling
        /*
         * Link  UI events to actions.
        */
        private void bindValue()
        {
            if (_value != null)
            {
                // Initial sync of colour, font and dependencies runs before the listener is
                // registered, flagged as an undo action.
                OnValueChanged(_value.Value, true);

                _value.RegisterListener(this);

                // Binds this ComboElement to its SelectionChanged event.
                this.SelectionChanged += ComboElement_SelectionChanged;
            }
        }

        private void ComboElement_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // If the current Tag.value is equal to the new item Tag.value:
            if (_value != null && !Equals(((// Get ComboBoxItem object.
                                            ((ComboBox)sender).SelectedItem as ComboBoxItem)
                                            .Tag as EnumValue).value,// Get the EnumValue object in Tag property, and its value.
                                                _value.Value.value) // Get Current Bean limited to EnumValue object, and its value.
                )
            {

                // The undo entry must be pushed before the assignment below so that it holds the
                // previous bean value.
                Config.ChangesHistory.AddToUndoStack(new Changeset(this, _value.Bean.Value));

                // Assigning new EnumValue to Bean.
                // Using the Bean will trigger event OnValueChanged(EnumValue value, bool isUndoAction)
                _value.Value = 
                    ((// Get ComboBoxItem object.
                    (ComboBox)sender).SelectedItem as ComboBoxItem)
                                            .Tag as EnumValue;


            }

        }

        /// <summary>
        /// Listener callback. After a user pick the selection already equals the bean, so only
        /// colour, font and rules get refreshed.
        /// </summary>
        public void OnValueChanged(EnumValue newValue, bool isUndoAction)
        {
            // If nothing is selected, or the current Tag.value differs from the bean's value:
            if (_value != null && (this.SelectedItem == null || !Equals(((// Get ComboBoxItem object.
                                            this.SelectedItem as ComboBoxItem)
                                            .Tag as EnumValue).value,// Get the EnumValue object in Tag property, and its value.
                                                _value.Value.value)) // Get Current Bean limited to EnumValue object, and its value.
                )
            {
                foreach (ComboBoxItem item in Items)
                {
                    // Matching relies on EnumValue.Equals, because every item's Tag is a separate
                    // EnumValue instance. Selecting raises SelectionChanged, which then finds
                    // equal values and records nothing.
                    if (item.Tag.Equals(newValue))
                    {
                        item.IsSelected = true;
                    }
                }
            }

            // Keeping font by CheckFont and visual informations to user by CheckColor.
            UIHelper.CheckColor(this);
            UIHelper.CheckFont(this);

            // Allowing this component to enable or disable others depending on its own state.
            if (CheckRules)
            {
                _config.Dependency.CheckDependencies(this);
            }
        }

        public void OnValueChanged(EnumValue newValue)
        {
            OnValueChanged(newValue, false);
        }
        #endregion
        #region Implementations from BranchElement;
        public UI_Engine.Param Param { get { return Bean != null ? Bean.Param : null; } }
        #endregion
        #region implementation of LeafElement
        public BeanContainer BeanContainer { get { return _value; } }
        public bool CheckRules { get; set; }
        public Bean Bean 
        {
            get { return BeanContainer != null ? BeanContainer.Bean : null; }
        }

        public bool IsRevised
        {
            get { return _value.IsRevised; }
        }

        public void ResetValue()
        {
            BeanContainer.ResetValue();
        }

        public void UndoChanges()
        {
            BeanContainer.UndoChanges();
        }

        public string Note 
        {
            get { 
                if(_config.Notes.ContainsKey(DxuId.Id))
                {
                    return _config.Notes[DxuId.Id];
                }
                return null;
            }
        }

        public void OnNoteChanged()
        {
            
            // A null note leaves the element without a tooltip.
            ToolTip = Note;            
        }

        public UI_Engine.Configuration Config
        {
            get { return _config; }
        }

        public void ClearValueAction()
        {
            // Clearing stores 0, which may match no enum item.
            _value.IntegerValue = 0;
        }
        #endregion
    }
}
