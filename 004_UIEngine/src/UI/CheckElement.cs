/*
 * A check box bound to a boolean parameter. Its value comes from the shared configuration values,
 * or else from a new ObservableBoolean built from the param's default. A click records an undo
 * entry and writes the new state. OnValueChanged mirrors the value into the box, refreshes colour,
 * font and dependency rules, and copies it to every referenced ObservableBoolean whose RefId
 * equals this param's ValueEquals. The box is collapsed when its ref is listed in
 * Search.ReferencedObservableBooleanList.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Xml;

namespace UI_Engine.UI
{
    class CheckElement : CheckBox, ILeafElement, IBranchElement, IDxuElement, ITrackable, ILableable, IValueChangeListener<bool>
    {
        public DxuId DxuId { get; private set; }
        public JustLabel LabelElement { get; set; }
        readonly Configuration _config;
        readonly BooleanContainer _value;
        readonly string _label;
        public string Label
        {
            get
            {
                return _label;
            }
        }

        /// <summary>
        /// A ref that is neither in the configured values nor resolvable to a param fails with an
        /// InvalidXmlException.
        /// </summary>
        internal CheckElement(string reference, Configuration config)
        {
            _config = config;
            this.DxuId = new DxuId(reference, true);
            VerticalAlignment = VerticalAlignment.Center;
            this.Margin = new Thickness(AppConsts.INDIVIDUAL_MARGIN);
            this.Padding = new Thickness(AppConsts.INDIVIDUAL_PADDING);
            this.CheckRules = true;
            if (_config.Values.ContainsKey(DxuId.Id))
            {
                _value = new BooleanContainer(_config.Values[DxuId.Id]);
            }
            else
            {
                Param param = _config.Search.ParamFromId(reference);
                if (param == null)
                {
                    throw new InvalidXmlException("unresolvable reference: " + reference);
                }
                _value = new BooleanContainer(new ObservableBoolean(param, Utility.ParseBool(param.Value)));
            }
            _label = _config.I18N.GetLabel(reference, Param.Label);
            bindValue();
            this.Loaded += CheckElement_Loaded;
            if (Search.ReferencedObservableBooleanList.Contains(reference))
            {
                this.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        internal static CheckElement ForNode(XmlNode node, Configuration config)
        {
            return new CheckElement(node.Attributes["ref"].Value, config);
        }

        private void CheckElement_Loaded(object sender, RoutedEventArgs e)
        {
            if (CheckRules)
            {
                _config.Dependency.CheckDependencies(this);
            }
            this.OnNoteChanged();
        }

        /// <summary>
        /// The initial sync passes isUndoAction true, so no changeset is recorded while building
        /// the control.
        /// </summary>
        void bindValue()
        {
            if (_value != null)
            {
                OnValueChanged(_value.Value, true);
                _value.RegisterListener(this);

                Click += CheckElement_Click;
            }
        }

        private void CheckElement_Click(object sender, RoutedEventArgs e)
        {
            if (_value != null)
            {
                Config.ChangesHistory.AddToUndoStack(new Changeset(this, _value.Bean.Value));
                // An indeterminate (null) IsChecked is stored as false.
                _value.Value = IsChecked.HasValue && IsChecked.Value == true;
            }
        }

        /// <summary>
        /// The box and the undo stack change only when the value differs from what is shown; for
        /// example, shown unchecked and new value true records a changeset with false, unless this
        /// is an undo, and then checks the box. Setting IsChecked in code does not raise Click, so
        /// this does not loop back into CheckElement_Click.
        /// </summary>
        public void OnValueChanged(bool newValue, bool isUndoAction)
        {
            if (!object.Equals(IsChecked, newValue))
            {
                if (!isUndoAction)
                {
                    Config.ChangesHistory.AddToUndoStack(new Changeset(this, IsChecked));
                }
                IsChecked = newValue;
            }
            UIHelper.CheckColor(this);
            UIHelper.CheckFont(this);
            if (CheckRules)
            {
                _config.Dependency.CheckDependencies(this);
            }
            // Every referenced boolean whose RefId equals this param's ValueEquals is set to the
            // same value, keeping linked booleans in step.
            if (Param.ValueEquals != null)
            {
                ObservableBoolean[] boolParam = Search.ReferencedObservableBoolean.Where(x => string.Equals(Param.ValueEquals, x.RefId)).ToArray();
                if (boolParam != null && boolParam.Length > 0)
                {
                    foreach (ObservableBoolean obsBoolPar in boolParam)
                    {
                        obsBoolPar.SetValue(newValue);
                    }
                }
            }
        }

        public void OnValueChanged(bool newValue)
        {
            OnValueChanged(newValue, false);
        }

        public BeanContainer BeanContainer
        {
            get { return _value; }
        }

        public bool CheckRules { get; set; }

        public Bean Bean
        {
            get { return (_value != null) ? _value.Bean : null; }
        }

        public Param Param
        {
            get { return (Bean != null) ? Bean.Param : default(Param); }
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
        /// Clearing writes false into the container rather than touching the box directly.
        /// </summary>
        public void ClearValueAction()
        {
            _value.Value=false;
        }
    }
}
