using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Editors;
using System.Xml;

namespace UI_Engine.UI
{

    /// <summary>
    /// Integer spin box leaf element. Its bounds come from Param.Min and Param.Max.
    /// </summary>
    class SpinElement : SpinEdit, ILeafElement, IValueChangeListener<decimal>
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
         * The SpinElement class has only one private constructor.
         * It is used only by the standard class constructor.
         */
        private SpinElement(string reference, XmlAttribute step, Configuration config)
        {

            // Setting up initial implementing fields.
            DxuId = new DxuId(reference, true);
            _config = config;

            // These lines set inherited UI properties from eventual Parent.
            this.VerticalAlignment = VerticalAlignment.Center;
            this.HorizontalAlignment = HorizontalAlignment.Left;
            this.Margin = new Thickness(AppConsts.INDIVIDUAL_MARGIN);
            this.Padding = new Thickness(AppConsts.INDIVIDUAL_PADDING);

            // When the element and its parent are loaded in memory.
            CheckRules = true;

            // Forcing SpinElement to be an int only editor.
            IsFloatValue = false;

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

            // Get text label from the Config.I18N class. 
            _label = _config.I18N.GetLabel(reference, this.Param.Label);

            // Assigning initial maximum and minimum, and _value default value.
            MaxValue = Convert.ToDecimal(Param.Max);
            MinValue = Convert.ToDecimal(Param.Min);
            // Width is kept between 128 and 256 pixels, whatever the layout offers.
            MinWidth = AppConsts.SPIN_MIN_WIDTH;
            MaxWidth = AppConsts.SPIN_MAX_WIDTH;

            // Assigning increment/decrement value
            if (step == null || string.IsNullOrWhiteSpace(step.Value))
            {
                Increment = 1;
            }
            else
            {
                // Parsed with the invariant culture, as the file writes it; it throws a
                // FormatException on non-numeric text.
                Increment = decimal.Parse(step.Value, CultureInfo.InvariantCulture);
            }



            // Button interaction.
            bindValue();
        }

        /*
         * Standard class constructor. Called directly via UI_Schema class.
         * 
         */
        public SpinElement(XmlNode node, Configuration config) : this(node.Attributes["ref"].Value, node.Attributes["step"], config)
        {
            // Rules are checked on load. The note tooltip is set only through
            // OnValueChanged(decimal).
            Loaded += SpinElement_Loaded;
        }

        #region Events
        private void SpinElement_Loaded(object sender, RoutedEventArgs e)
        {
            if (CheckRules)
            {
                Config.Dependency.CheckDependencies(this);
            }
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

                // Binds this SpinEdit to its value change events.
                EditValueChanged += SpinElement_EditValueChanged;
            }
        }

        // Called when the spin value is edited.
        void SpinElement_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            // The constructor always assigns _value, so it is not null-checked here. The
            // comparison uses decimals, as in the slider.
            if (!Equals(Value, Convert.ToDecimal(_value.Bean.Value)))
            {
                Config.ChangesHistory.AddToUndoStack(new Changeset(this, _value.Bean.Value));
                // Unlike the slider, the bean is updated synchronously, inside the edit event.
                _value.Value = Value;
            }
        }
        #endregion

        #region OnValueChanged handling
        //Called when an event is dispatched to this component.             
        public void OnValueChanged(decimal newValue, bool isUndoAction)
        {
            // As it's callback function, it has to check either values changed or not.
            if (!Equals(newValue, Value))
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
            // Listener updates also refresh the tooltip, which the Loaded handler does not do.
            OnNoteChanged();
        }
        #endregion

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
            ToolTip = Note;
        }

        public Configuration Config
        {
            get { return _config; }
        }

        public void ClearValueAction()
        {
            // Clearing stores 0, which may lie outside MinValue to MaxValue.
            _value.Value = 0;
        }
        #endregion
    }
}
