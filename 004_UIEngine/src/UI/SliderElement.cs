using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using UI_Engine.CustomControls;
using System.Xml;


namespace UI_Engine.UI
{

    /// <summary>
    /// Slider leaf element for numeric or enum parameters. Its value is held in a NumberContainer.
    /// </summary>
    class SliderElement : DxuSlider, ILeafElement, IValueChangeListener<decimal>
    {
        private readonly Configuration _config;
        private readonly NumberContainer _value;
        private readonly string _label;
        #region Implementation Fields
        public DxuId DxuId { get; private set; }
        public JustLabel LabelElement { get; set; }
        public string Label { get { return _label; } }
        #endregion
        /**
         * The SliderElement class has only one private constructor.
         * It is used only by the standard class constructor.
         */
        private SliderElement(string reference, XmlAttribute func, XmlAttribute step, Configuration config)
        {
            // Setting up initial implementing fields.
            DxuId = new DxuId(reference, true);
            _config = config;

            // These lines set inherited UI properties from eventual Parent.
            this.VerticalAlignment = VerticalAlignment.Center;
            this.Margin = new Thickness(AppConsts.INDIVIDUAL_MARGIN);
            this.Padding = new Thickness(AppConsts.INDIVIDUAL_PADDING);

            // When the element and its parent are loaded in memory.
            CheckRules = true;

            // Value can be either associated to an existing value or a new one is created from the parameter.
            if (_config.Values.ContainsKey(DxuId.Id))
            {
                _value = new NumberContainer(_config.Values[DxuId.Id]);
            }
            else
            {
                // A new bean starts at 0 and is not stored in Config.Values.
                _value = new NumberContainer(new ObservableInteger(_config.Search.ParamFromId(reference), 0));
            }
            // Enum parameters take their slider positions from the referenced enum. Func and Step
            // apply only to the other types.
            if(Param.Type == ParamType.EnumsParam)
            {
                EnumSliderValues = config.Search.DxuEnumFromId(Param.Ref);
            }
            else
            {
                if (func == null || string.IsNullOrWhiteSpace(func.Value))
                {
                    // A missing or blank func attribute becomes an empty string.
                    Func = "";
                }
                else
                {
                    Func = func.Value;
                }
                if (step == null || string.IsNullOrWhiteSpace(step.Value))
                {
                    // Without a step attribute the slider moves in whole units.
                    Step = 1;
                }
                else
                {
                    // Parsed with the invariant culture, as the file writes it; it throws a
                    // FormatException on non-numeric text.
                    Step = decimal.Parse(step.Value, CultureInfo.InvariantCulture);
                }
            }
            // Get text label from the Config.I18N class. 
            _label = _config.I18N.GetLabel(reference, this.Param.Label);

            // Assigning initial maximum and minimum, and _value default value.
            Value = _value.Value;
            Minimum = Param.Min;
            Maximum = Param.Max;
          

            // Button interaction.
            bindValue();
        }

        /*
         * Standard class constructor. Called directly via UI_Schema class.
         * 
         */
        public SliderElement(XmlNode node, Configuration config) : this(node.Attributes["ref"].Value, node.Attributes["func"], node.Attributes["step"], config)
        {
            // Rules and notes are applied only once the slider is loaded.
            Loaded += SliderElement_Loaded;
        }

        #region Events
        private void SliderElement_Loaded(object sender, RoutedEventArgs e)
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
                // Initial sync runs as an undo action, so constructing the element pushes no undo
                // entry.
                OnValueChanged(_value.Value, true);

                _value.RegisterListener(this);

                // Binds this slider to its value change events.
                Slider.EditValueChanged += Slider_EditValueChanged;
            }
        }

        // Called when the slider value is edited.
        void Slider_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {
            // The bean value is converted to decimal first because boxed values of different types
            // never compare equal. For example, Equals(5m, 5) is false.
            if (_value != null && !Equals(Value, Convert.ToDecimal(_value.Bean.Value)))
            {
                // The undo entry is pushed now, while the bean still holds the previous value.
                Config.ChangesHistory.AddToUndoStack(new Changeset(this, _value.Bean.Value));
                // This is a hack.
                this.Dispatcher.BeginInvoke(new Action(delegate()
                {
                    // Runs after the current event handler returns, and reads Value at that later
                    // moment rather than the value from the event.
                    _value.Value = Value;
                }));
            }
        }
        #endregion

        #region OnValueChanged handling
        //Called when an event is dispatched to this component.        
        public void OnValueChanged(decimal newValue, bool isUndoAction)
        {
            // As it's callback function, it has to check either values changed or not.
            if (!Equals(Value, newValue))
            {
                // If not UndoAction is set:
                if (!isUndoAction)
                {
                    // The previous value is kept in the bean's own number type, so undo can set it.
                    Config.ChangesHistory.AddToUndoStack(new Changeset(this, Convert.ChangeType(Value, _value.Bean.Value.GetType())));
                }             
                // Setting the new value.
                Value = newValue;
            }

            UIHelper.CheckColor(this);
            UIHelper.CheckFont(this);
            if (CheckRules)
            {
                Config.Dependency.CheckDependencies(this);
            }
        }

        public void OnValueChanged(decimal newValue)
        {
            OnValueChanged(newValue, false);
        }
        #endregion

        #region Implementations from BranchElement;
        /// <summary>
        /// Param is null whenever the element has no bean.
        /// </summary>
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
            ToolTip = Note;
        }

        public Configuration Config
        {
            get { return _config; }
        }

        public void ClearValueAction()
        {
            // Clearing stores 0, which may lie outside Param.Min to Param.Max.
            _value.Value = 0;
        }
        #endregion
    }
}
