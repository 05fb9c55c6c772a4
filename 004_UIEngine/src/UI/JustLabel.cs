/*
 * A text label for one referenced id. It shows the localized text for the reference and, once
 * loaded, takes the configuration's note as its tooltip. It reports no revision, and reset, undo
 * and clearing do nothing. It is hidden when its reference appears in
 * Search.ReferencedObservableBooleanList.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace UI_Engine.UI
{
    class JustLabel : TextBlock, IDxuElement, ITrackable
    {
        private readonly Configuration _config;

        public DxuId DxuId { get; private set; }
        public string Notes{ get; set;}
        /// <summary>
        /// The parameterless constructor leaves _config null, so Note would throw if it were read
        /// on an instance made this way; its id is empty, so rules pass it by.
        /// </summary>
        public JustLabel() { DxuId = new DxuId(string.Empty); }
        public JustLabel(string reference, Configuration config)
        {
            DxuId = new DxuId(reference, true);
            _config = config;
            // The reference is passed as both arguments of the label lookup.
            Text = _config.I18N.GetLabel(reference, reference);
            VerticalAlignment = VerticalAlignment.Center;
            Loaded += JustLabel_Loaded;
            Margin = new Thickness(AppConsts.INDIVIDUAL_MARGIN);
            Padding = new Thickness(AppConsts.INDIVIDUAL_PADDING);

            // Collapsed rather than hidden, so the label takes no space in its grid row.
            if (Search.ReferencedObservableBooleanList.Contains(reference))
            {
                this.Visibility = Visibility.Collapsed;
            }
        }


        private void JustLabel_Loaded(object sender, RoutedEventArgs e)
        {
            OnNoteChanged();
        }


        #region ITrackable

        /// <summary>
        /// Always false, so a label never makes its container report a revision.
        /// </summary>
        public bool IsRevised
        {
            get { return false; }
        }

        public void ResetValue()
        {
          
        }

        public void UndoChanges()
        {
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
