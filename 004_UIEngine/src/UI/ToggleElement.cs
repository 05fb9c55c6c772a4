/*
 * A ToggleBox bound to one boolean configuration value, chosen by a node's ref attribute.
 * Construction reuses the stored ObservableBoolean or starts a new one at false, reads the
 * localised label, then binds. Binding pushes the initial value into the inner CheckBoxElement,
 * registers this element as listener, and only then hooks user changes. A user toggle records the
 * prior value on the undo stack and writes the checked state back. Model changes set IsChecked,
 * refresh label styling and rerun dependency rules.
 */
using System;
using System.Linq;
using DevExpress.Xpf.Editors;
using System.Windows;
using UI_Engine.CustomControls;

namespace UI_Engine.UI
{
    class ToggleElement : ToggleBox, ILeafElement, IBranchElement, IDxuElement, ITrackable, ILableable, IValueChangeListener<bool>
    {
        #region Members
        private readonly Configuration _config;
        /// <summary>
        /// Wraps the boolean value for this id; bindValue registers this element as its listener.
        /// </summary>
        private readonly BooleanContainer _value;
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
        private ToggleElement(string reference, Configuration config)
        {
            _config = config;
            this.DxuId = new DxuId(reference, true);
            this.VerticalAlignment = System.Windows.VerticalAlignment.Center;
            Margin = new Thickness(AppConsts.INDIVIDUAL_MARGIN);
            this.Padding = new Thickness(AppConsts.INDIVIDUAL_PADDING);
            CheckRules = true;
            // Reusing the stored value keeps all elements with the same id in step. The cast
            // requires the stored value to be an ObservableBoolean.
            if (_config.Values.ContainsKey(this.DxuId.Id))
            {
                _value = new BooleanContainer((ObservableBoolean)_config.Values[this.DxuId.Id]);
            }
            else
            {
                // When nothing is stored for the id, the new value starts as false (unchecked).
                _value = new BooleanContainer(new ObservableBoolean(_config.Search.ParamFromId(reference), false));
            }
            _label = _config.I18N.GetLabel(reference, this.Param.Label);
            // Needs both _value and the label in place, and runs before the Loaded event.
            bindValue();
        }
        public ToggleElement(System.Xml.XmlNode node,Configuration config) : this(node.Attributes["ref"].Value,config)
        {
            Loaded += ToggleElement_Loaded;
        }
        #endregion

        #region Events
        private void ToggleElement_Loaded(object sender, RoutedEventArgs e)
        {
            if (CheckRules)
            {
                Config.Dependency.CheckDependencies(this);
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
                CheckBoxElement.EditValueChanged += CheckBoxElement_EditValueChanged;
            }
        }
        /// <summary>
        /// No comparison is made first: each EditValueChanged records the stored Bean value as a
        /// Changeset, then writes the new state.
        /// </summary>
        private void CheckBoxElement_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            if (_value != null)
            {
                Config.ChangesHistory.AddToUndoStack(new Changeset(this, _value.Bean.Value));
                // An indeterminate (null) IsChecked is stored as false.
                _value.Value = CheckBoxElement.IsChecked.HasValue && CheckBoxElement.IsChecked == true;
            }
        }
        #endregion

        #region From IValueChangeListener

        /// <summary>
        /// Object.Equals compares the nullable check state with a bool, and null equals neither
        /// value. Example: IsChecked is null and newValue is false; they differ, so IsChecked
        /// becomes false. The undo entry holds the stored Bean value, not the check state.
        /// </summary>
        public void OnValueChanged(bool newValue, bool isUndoAction) //here isUndoAction decides if the change comes from the undo/redo action
        {
            if (!Object.Equals(CheckBoxElement.IsChecked, newValue))
            {
                if (!isUndoAction)
                {
                    Config.ChangesHistory.AddToUndoStack(new Changeset(this, _value.Bean.Value));
                }
                CheckBoxElement.IsChecked = newValue;
            }
            UIHelper.CheckColor(this);
            UIHelper.CheckFont(this);
            if (CheckRules)
            {
                Config.Dependency.CheckDependencies(this);
            }
        }
        /// <summary>
        /// Without the flag the change counts as an ordinary one and is recorded for undo.
        /// </summary>
        public void OnValueChanged(bool newValue)
        {
            OnValueChanged(newValue, false);
        }
        #endregion
        #region From ILeafElement
        public Param Param { get { if (Bean != null) { return Bean.Param; } return null; } }

        public BeanContainer BeanContainer { get { return _value; } }

        public bool CheckRules { get; set; }

        public Bean Bean { get { if (BeanContainer != null) { return BeanContainer.Bean; } return null; } }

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
        public string Note
        {
            get
            {
                // Returns null when Config.Notes has no entry for this id.
                if (_config.Notes.ContainsKey(DxuId.Id))
                {
                    return _config.Notes[DxuId.Id];
                }
                return null;
            }
        }

        public void OnNoteChanged()
        {
            this.ToolTip = Note;
        }
        #endregion

        #region ILeafElement From Configuration
        public Configuration Config { get { return _config; } }
        #endregion

        #region ILeafElement From ClearValueAction
        /// <summary>
        /// Clears by storing false through the container.
        /// </summary>
        public void ClearValueAction()
        {
            _value.Value = false;
        }
        #endregion
    }
}
