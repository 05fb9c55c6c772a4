/*
 * Binds a text box and a special-character picker to one string configuration value. convertString
 * base64-decodes the stored value and swaps each special symbol character for its display text;
 * revertString undoes the swap and re-encodes before anything is stored. Typing goes through
 * TextChanged and revertString into the container, with the old encoded value pushed on the undo
 * stack. Model changes arrive through OnValueChanged, which compares the decoded text, updates the
 * box and refreshes styling and dependency rules. Choosing a picker entry appends its label to the
 * text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using UI_Engine.CustomControls;
using System.Windows.Controls;


namespace UI_Engine.UI
{
    // this class is used to show a text box and a picker of special characters;
    // the value is kept base64 encoded.
    class UnicodeElement : UI_Engine.CustomControls.Unicode, ILeafElement, IBranchElement, IDxuElement, ITrackable, ILableable, IValueChangeListener<string>
    {
        #region Members
        private readonly Configuration _config;
        /// <summary>
        /// Holds the encoded string, never the text as displayed.
        /// </summary>
        private readonly StringContainer _value;
        private readonly string _label;
        #endregion

        #region Properties

        #region From ILeafElement
        public DxuId DxuId { get; private set; }
        #endregion

        #endregion

        #region Constructors
        //This Depending on any XML node use with reference attribute
        private UnicodeElement(string reference, Configuration config)
        {
            this.DxuId = new DxuId(reference, true);
            _config = config;
            this.MinWidth = AppConsts.EDIT_MIN_WIDTH;
            this.MaxWidth = AppConsts.EDIT_MAX_WIDTH;
            this.VerticalAlignment = System.Windows.VerticalAlignment.Center;
            CheckRules = true;
            // Reusing the stored value keeps all elements with the same id in step. The cast
            // requires the stored value to be an ObservableString.
            if (_config.Values.ContainsKey(this.DxuId.Id))
            {
                _value = new StringContainer((ObservableString)_config.Values[this.DxuId.Id]);
            }
            else
            {
                // When nothing is stored for the id, the new value starts as an empty string.
                _value = new StringContainer(new ObservableString(_config.Search.ParamFromId(reference), String.Empty));
            }
            _label = _config.I18N.GetLabel(reference, this.Param.Label);
            // InitElements must run before bindValue, because bindValue writes textBox.Text and
            // hooks TextChanged. Inside InitSpecialCharacters, selection is set to index 0 before
            // its handler is attached, so the initial selection appends nothing.
            InitElements();
            bindValue();
        }


        /// <summary>
        /// The initial value is pushed with isUndoAction set before TextChanged is hooked, so
        /// loading records no undo entry and is not written back.
        /// </summary>
        private void bindValue()
        {
            if (_value != null)
            {
                OnValueChanged(_value.Value, true);
                _value.RegisterListener(this);
                textBox.TextChanged += TextBox_TextChanged;
            }
        }

        /// <summary>
        /// The comparison is between encoded forms, so text that encodes to the value already
        /// stored writes nothing. A real edit records the previous encoded value, then stores the
        /// new encoding.
        /// </summary>
        void TextBox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            if (!String.Equals(_value.Value, revertString(textBox.Text)))
            {
                Config.ChangesHistory.AddToUndoStack(new Changeset(this, _value.Bean.Value));
                _value.Value = revertString(textBox.Text);
            }
        }

        private void InitElements()
        {
            InitTextBox();
            InitSpecialCharacters();
        }
        private void InitTextBox()
        {
            textBox.Margin = new Thickness(AppConsts.INDIVIDUAL_MARGIN);
            textBox.Padding = new Thickness(2);

        }
        private void InitSpecialCharacters()
        {
            comboBox.Margin = new Thickness(AppConsts.COMBO_INDIVIDUAL_MARGIN);
            comboBox.Padding = new Thickness(AppConsts.COMBO_INDIVIDUAL_PADDING);
            comboBox.Height = 22;
            // Items show their Label and supply their Value as the selected value.
            comboBox.DisplayMemberPath = "Label";
            comboBox.SelectedValuePath = "Value";
            comboBox.ItemsSource = SpecialCharacter.getSpecialCharacters();
            comboBox.SelectedIndex = 0;
            comboBox.SelectionChanged += ComboBox_SelectionChanged;
        }

        /// <summary>
        /// An entry whose Value is the string "0" appends nothing; any other entry appends its
        /// Label. Appending raises TextChanged, which stores the new text. Choosing the entry that
        /// is already selected raises no SelectionChanged, so it appends nothing.
        /// </summary>
        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                SpecialCharacter selectedcharacter = e.AddedItems[0] as SpecialCharacter;
                if (selectedcharacter != null&& !string.Equals(selectedcharacter.Value, "0"))
                {
                    textBox.Text += selectedcharacter.Label;
                }
            }
        }

        public UnicodeElement(System.Xml.XmlNode node, Configuration config) : this(node.Attributes["ref"].Value, config)
        {
            Loaded += new RoutedEventHandler(UnicodeElement_Loaded);
        }
        #endregion

        #region Events
        private void UnicodeElement_Loaded(object sender, RoutedEventArgs e)
        {

        }
        #endregion

        #region From ILabelable
        public JustLabel LabelElement { get; set; }

        public string Label { get { return _label; } }
        #endregion

        #region From ILeafElement
        public BeanContainer BeanContainer { get { return _value; } }

        public bool CheckRules { get; set; }

        public Param Param { get { if (Bean != null) { return Bean.Param; } return null; } }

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
            ToolTip = Note;
        }
        #endregion


        #region From ILeafElement

        public void ClearValueAction()
        {
            // Stores an empty string directly through the container.
            _value.Value =  String.Empty ;
        }

        #endregion
        #region Unicode Decode From base64 to utf-16 , cr lf replacement

        /// <summary>
        /// Decodes the value, then replaces each key character from getSpecialSymbols with its
        /// mapped string, one key at a time. A null value is returned unchanged.
        /// </summary>
        private String convertString(String value)
        {
            if (value != null)
            {
                value = Utils.base64Decode(value);

                Dictionary<char, string> keyvalues = SpecialCharacter.getSpecialSymbols();
                foreach (var key in keyvalues.Keys)
                {
                    value = value.Replace(key.ToString(), keyvalues[key]);
                }
            }
            return value;
        }

        /// <summary>
        /// Reverse of convertString: each mapped string is turned back into its key character, then
        /// the result is base64-encoded. A null value is returned as null without encoding.
        /// </summary>
        private String revertString(String value)
        {
            if (value != null)
            {
               
                Dictionary<char, string> keyvalues = SpecialCharacter.getSpecialSymbols();
                foreach (var key in keyvalues.Keys)
                {
                    value = value.Replace(keyvalues[key], key.ToString());
                }
                return Utils.base64Encode(value);
            }
            return value;
        }

        #endregion

        #region From IValueChangeListener

        /// <summary>
        /// The decoded form of newValue is compared with the box, so identical content is left
        /// alone. Otherwise, unless the change comes from undo or redo, the box's current content
        /// is re-encoded and recorded before the decoded value is shown. Styling and dependency
        /// rules are refreshed in every case.
        /// </summary>
        public void OnValueChanged(String newValue, bool isUndoAction) //here isUndoAction decides if the change comes from the undo/redo action
        {
            if (!String.Equals(textBox.Text, convertString(newValue)))
            {
                if (!isUndoAction)
                {
                    Config.ChangesHistory.AddToUndoStack(new Changeset(this, revertString(textBox.Text)));
                }
                textBox.Text = convertString( newValue);
            }
            UIHelper.CheckColor(this);
            UIHelper.CheckFont(this);
            if (CheckRules)
            {
                _config.Dependency.CheckDependencies(this);
            }
        }
        public void OnValueChanged(String newValue)
        {
            OnValueChanged(newValue, false);
        }
        #endregion

        #region Configuration
        public Configuration Config { get { return _config; } }
        #endregion
    }
}
