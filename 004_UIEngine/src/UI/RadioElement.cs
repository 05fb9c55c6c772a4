using System.Linq;
using System.Windows;
using System.Windows.Controls;
using UI_Engine.UI;
using System.Xml;

namespace UI_Engine.UI
{
    /// <summary>
    /// Radio group leaf element for an enum parameter. Each enum entry becomes one RadioButton in
    /// this panel.
    /// </summary>
    class RadioElement : StackPanel, ILeafElement, IValueChangeListener<long>
    {
        private readonly Configuration _config;
        private readonly EnumContainer _value;
        private readonly string _label;
        /// <summary>
        /// Static counter shared by every RadioElement instance and never reset.
        /// </summary>
        private static int GroupID = 0;

        #region Implementaion Fields
        public DxuId DxuId { get; private set; }
        public JustLabel LabelElement { get; set; }
        public string Label { get { return _label; } }
        #endregion

        /**
         * The RadioElement class has only one private constructor.
         * It is used only by the standard class constructor.
         */        
        private RadioElement(string reference, Configuration config)
        {
            // Setting up initial implementing fields.
            DxuId = new DxuId(reference, true);
            _config = config;

            // These lines set inherited UI properties from eventual Parent.
            this.VerticalAlignment = VerticalAlignment.Center;
            this.Margin = new Thickness(AppConsts.INDIVIDUAL_MARGIN);

            // When the element and its parent are loaded in memory.
            CheckRules = true;

            // Value can be either associated to an existing value or a new one is created from the parameter.
            if (_config.Values.ContainsKey(DxuId.Id))
            {
                _value = new EnumContainer(_config.Values[DxuId.Id]);
            }
            else
            {
                // long.Parse throws a FormatException when the parameter value is not an integer.
                // Unlike the other elements, this bean is not stored in Config.Values.
                _value = new EnumContainer(new ObservableBean<long>(_config.Search.ParamFromId(reference), 0, long.Parse(_config.Search.ParamFromId(reference).Value)));
            }
            // Get text label from the Config.I18N class. 
            _label = _config.I18N.GetLabel(reference, this.Param.Label);

            // DxuEnum linked to this parameter.
            DxuEnum dxuEnum = _config.Search.DxuEnumFromId(reference);


            // Populating the RadioButtons lists.
            if (dxuEnum != null)
            {
                bool bElementIsSet = false;
                // The counter keeps group names unique. For example, id "P1" with counter 3 gives
                // "P13", so two elements on the same id do not uncheck each other's radios.
                string radioGroupName = DxuId.Id + (GroupID++);
                foreach (DxuEnumElement element in dxuEnum.Get)
                {
                    RadioButton radio = new RadioButton() { Content = element.Label, GroupName = radioGroupName, Tag = element.Value };

                    // This tests if a default RadioButton value is set or not.
                    if(_value != null && !bElementIsSet && Equals(_value.IntegerValue, element.Value))
                    {
                        // Only the first radio whose Tag equals the stored value gets checked.
                        radio.IsChecked = true;
                        bElementIsSet = true;
                    }
                    else
                    {
                        // Every radio gets a definite true or false, which GetSelectedRadio relies
                        // on when reading IsChecked.Value.
                        radio.IsChecked = false;
                    }

                    // Assigning radio to this Stack Panel.
                    this.Children.Add(radio);
                }

                // If there is no default selected radio, select the first input by default.
                if(!bElementIsSet)
                {
                    ((RadioButton)this.Children[0]).IsChecked = true;
                    if(_value != null)
                    {
                        // The listener is not registered yet, so this assignment does not call
                        // back into OnValueChanged.
                        _value.Value = 0L;
                    }                    
                }
            }

            // Button interaction.
            bindValue();
        }

        /*
         * Standard class constructor. Called directly via UI_Schema class.
         * 
         */
        public RadioElement(XmlNode node, Configuration config) : this(node.Attributes["ref"].Value, config)
        {
            // Only the XmlNode constructor hooks Loaded, so rules and notes are applied once the
            // element is in the visual tree.
            Loaded += RadioElement_Loaded;
        }

        #region Events
        private void RadioElement_Loaded(object sender, RoutedEventArgs e)
        {
            if (CheckRules)
            {
                Config.Dependency.CheckDependencies(this);
            }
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
                // Initial sync runs as an undo action, before the listener and the Checked
                // handlers exist, so no undo entry is pushed.
                OnValueChanged(_value.IntegerValue, true);

                _value.RegisterListener(this);

                // Binds the Checked event of each radio to this RadioElement.
                foreach (var item in Children)
                {
                    ((RadioButton)item).Checked += radio_Click;
                }
            }
        }

        // Called when a radio of this element gets checked.
        private void radio_Click(object sender, RoutedEventArgs e)
        {
            // The sender is cast as RadioButton.
            RadioButton radio = (sender as RadioButton);

            // Move on only if the sender is a RadioButton.
            if (radio != null)
            {
                // Checked fires only on the radio being checked, not on the one being cleared, so
                // a single pick pushes one undo entry. The entry holds the value from before the
                // assignment below.
                Config.ChangesHistory.AddToUndoStack(new Changeset(this,_value.Bean.Value));

                _value.Value = (long)radio.Tag;
            }
        }
        #endregion

        #region OnValueChanged handlingU
        //Called when an event is dispatched to this component.        
        private long GetSelectedRadio()
        {
            // Returns 0 when no radio is checked.
            foreach (RadioButton radio in Children)
            {
                if (radio.IsChecked.Value)
                {
                    return (long)radio.Tag;
                }
            }
            return 0;
        }

        /// <summary>
        /// Listener callback. Radios are only touched when the checked one differs from newValue;
        /// colour, font and rules are always refreshed.
        /// </summary>
        public void OnValueChanged(long newValue, bool isUndoAction)
        {
            // As it's callback function, it has to check either values changed or not.
            if (!Equals(GetSelectedRadio(), newValue))
            {
                // If not UndoAction is set:
                if (!isUndoAction)
                {
                    // Undo actions must not push themselves back onto the undo stack.
                    Config.ChangesHistory.AddToUndoStack(new Changeset(this, _value.Bean.Value));
                }   

                // Iterating through child components and setting them to the newValue, which has to be set.
                foreach (RadioButton item in Children)
                {
                    if (Equals((long)item.Tag, newValue))
                    {
                        SetChecked(item, true);
                    }
                    else
                    {
                        // Unchecks the other radios.
                        SetChecked(item, false);
                    }
                }
            }
            UIHelper.CheckColor(this);
            UIHelper.CheckFont(this);
            if (CheckRules)
            {
                Config.Dependency.CheckDependencies(this);
            }
        }

        public void OnValueChanged(long newValue)
        {
            OnValueChanged(newValue, false);
        }

        #endregion
        // Sets IsChecked only when it differs from the wanted state.
        private static void SetChecked(RadioButton radio, bool Checked)
        {
            // Reads IsChecked.Value, so it needs a radio whose state is not null. The constructor
            // always sets one.
            if (radio.IsChecked.Value != Checked)
            {
                radio.IsChecked = Checked;
            }
        }

        #region Implementations from BranchElement;
        public Param Param { get { return Bean != null ? Bean.Param : null; } }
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
            // A null note leaves the element without a tooltip.
            ToolTip = Note;           
        }

        public Configuration Config
        {
            get { return _config; }
        }

        public void ClearValueAction()
        {
            _value.IntegerValue = 0;
        }
        #endregion
    }
}
