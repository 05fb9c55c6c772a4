/*
 * A DevExpress TextEdit bound to one configuration value, chosen by the ref attribute of an XML
 * node. The constructor reuses the ObservableString already stored in Config.Values for that id,
 * or creates a new empty one. It then picks an input mask from the parameter type and binds in
 * both directions. User edits pass through EditElement_EditValueChanged into the container after
 * the old value is pushed on the undo stack; model changes arrive through OnValueChanged, which
 * updates Text, restyles the label and reruns dependency rules. Notes, reset and undo are
 * delegated to Config and the BeanContainer.
 */
using DevExpress.Xpf.Editors;
using System;
using System.Linq;
using System.Windows.Input;
using System.Windows;
namespace UI_Engine.UI
{
    class EditElement : TextEdit, ILeafElement, IBranchElement, IDxuElement, ITrackable, ILableable, IValueChangeListener<string>
    {
        #region Members
        private readonly Configuration _config;
        /// <summary>
        /// Wraps the string value for this id; bindValue registers this element as its listener.
        /// </summary>
        private readonly StringContainer _value;
        private readonly string _label;
        #endregion

        #region Properties

        #region From ILeafElement
        public DxuId DxuId { get; private set; }
        #endregion

        #region From ILabelable
        public JustLabel LabelElement { get; set; }

        public string Label { get { return _label; } }
        #endregion

        #endregion

        #region Constructors
        //This Depending on any XML node use with reference attribute
        private EditElement(string reference, Configuration config)
        {
            this.DxuId = new DxuId(reference, true);
            _config = config;
            this.MinWidth = AppConsts.EDIT_MIN_WIDTH;
            this.MaxWidth = AppConsts.EDIT_MAX_WIDTH;
            this.VerticalAlignment = System.Windows.VerticalAlignment.Center;
            Margin = new Thickness(AppConsts.INDIVIDUAL_MARGIN);
            this.Padding = new Thickness(AppConsts.INDIVIDUAL_PADDING);
            CheckRules = true;
            // Reusing the stored ObservableString keeps all elements with the same id in step. The
            // cast requires the stored value for this id to be an ObservableString.
            if (_config.Values.ContainsKey(this.DxuId.Id))
            {
                _value = new StringContainer((ObservableString)_config.Values[this.DxuId.Id]);
            }
            else
            {
                _value = new StringContainer(new ObservableString(_config.Search.ParamFromId(reference), String.Empty));
            }
            // Bean.ParamType is read through _value, so _value must be assigned before this point.
            // Types not listed keep the TextEdit's default mask settings.
            switch (Bean.ParamType)
            {
                case ParamType.StringParam:
                    this.MaskType = MaskType.None;
                    break;
                case ParamType.IpAddressParam:
                    MaskType = MaskType.RegEx;
                    Mask = "([1-9]|[1-9][0-9]|1[0-9][0-9]|2[0-4][0-9]|25[0-5])(\\.([0-9]|[1-9][0-9]|1[0-9][0-9]|2[0-4][0-9]|25[0-5])){3}";
                    break;
                // Binary-hex fields hold a single character, and Backspace empties the whole field
                // through EditElement_KeyDown.
                case ParamType.BinHexParam:
                    PreviewKeyDown +=EditElement_KeyDown;
                    MaxLength = 1;
                    break;
                case ParamType.Base64Param:
                    MaskType = MaskType.RegEx;
                    Mask = "(([A-Za-z0-9+/]{4})*([A-Za-z0-9+/]{3}=|[A-Za-z0-9+/]{2}==)?){1}";
                    break;
                // The three date and time types share one branch, which uses the parameter's own
                // format string as a DateTime mask.
                case ParamType.TimeParam:
                case ParamType.DateParam:
                case ParamType.DateTimeParam:
                    Mask = Param.Format;
                    MaskType = MaskType.DateTime;
                    break;
            }
            // The mask is not used to format the displayed text.
            MaskUseAsDisplayFormat = false;

            if (Param != null)
            {
                // A null or non-positive MaxLength leaves the current limit in place, including
                // the limit of 1 set for binary-hex.
                if (Param.MaxLength != null && Param.MaxLength > 0)
                    MaxLength = (int)Param.MaxLength;
            }
            // Label lookup is by reference, and the parameter's own label is passed as the second
            // argument.
            _label = _config.I18N.GetLabel(reference, this.Param.Label);
            // Must run last. bindValue fills Text with isUndoAction set and hooks EditValueChanged
            // only afterwards, so the initial fill records no undo entry and is not written back.
            bindValue();
        }

        private void EditElement_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Back)
            {
                EditElement editelement = sender as EditElement;
                if (editelement != null)
                    editelement.Clear();
            }
        }

        /// <summary>
        /// The node must carry a ref attribute; its value selects the configuration entry.
        /// </summary>
        public EditElement(System.Xml.XmlNode node,Configuration config) : this(node.Attributes["ref"].Value,config)
        {
            Loaded += new RoutedEventHandler(EditElement_Loaded);
        }
        #endregion

        #region Events
        /// <summary>
        /// Dependency rules and the tooltip are refreshed again once the control is in the visual
        /// tree.
        /// </summary>
        private void EditElement_Loaded(object sender, RoutedEventArgs e)
        {
            if (CheckRules)
            {
                _config.Dependency.CheckDependencies(this);
            }
            OnNoteChanged();
        }


        #endregion

        #region Private Methods
        private void bindValue()
        {
            if (_value != null)
            {
                OnValueChanged(_value.Value, true);
                _value.RegisterListener(this);
                EditValueChanged += EditElement_EditValueChanged;
            }
        }
        /// <summary>
        /// The equality check means that setting Text to the value already stored, as
        /// OnValueChanged does, adds no undo entry. The Changeset captures the Bean value from
        /// before the change.
        /// </summary>
        private void EditElement_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            if (!String.Equals(_value.Value, Text))
            {
                Config.ChangesHistory.AddToUndoStack(new Changeset(this, _value.Bean.Value));
                _value.Value = Text;
            }
        }
        #endregion

        #region From IValueChangeListener

        /// <summary>
        /// When Text differs and the change does not come from undo or redo, the current Text is
        /// saved as a Changeset before it is overwritten. Label colour, font and dependency rules
        /// are refreshed even when Text is unchanged.
        /// </summary>
        public void OnValueChanged(String newValue, bool isUndoAction) //here isUndoAction decides if the change comes from the undo/redo action
        {
            if (!String.Equals(Text, newValue))
            {
                if (!isUndoAction)
                {
                    Config.ChangesHistory.AddToUndoStack(new Changeset(this, this.Text));
                }
                Text = newValue;
            }
            UIHelper.CheckColor(this);
            UIHelper.CheckFont(this);
            if (CheckRules)
            {
                _config.Dependency.CheckDependencies(this);
            }
        }
        /// <summary>
        /// Without the flag the change counts as an ordinary one and is recorded for undo.
        /// </summary>
        public void OnValueChanged(String newValue)
        {
            OnValueChanged(newValue, false);
        }
        #endregion
        #region From ILeafElement
        public BeanContainer BeanContainer { get { return _value; } }

        public Param Param { get { if (Bean != null) { return Bean.Param; } return null; } }

        public Bean Bean { get { if (BeanContainer != null) { return BeanContainer.Bean; } return null; } }

        public bool CheckRules { get; set; }

        public bool IsRevised
        {
            get
            {
                return BeanContainer.IsRevised;
            }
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


        #region From IDxuElement
        /// <summary>
        /// Returns null when Config.Notes has no entry for this id.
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
        /// <summary>
        /// A null note clears the tooltip.
        /// </summary>
        public void OnNoteChanged()
        {
            ToolTip = Note;
        }
        #endregion

        #region Configuration
        public Configuration Config { get { return _config; } }
        #endregion

        #region From ILeafElement

        /// <summary>
        /// Clears the stored value, not just the text box, by setting the container to an empty
        /// string.
        /// </summary>
        public void ClearValueAction()
        {
            _value.Value = string.Empty;
        }

        #endregion
    }
}
