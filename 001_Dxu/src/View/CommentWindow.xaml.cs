/*
 * Shows a configuration's notes for editing and, on Save, hands each one back to UIEngine to store
 * in the same configuration view.
 */
using System.Collections.Generic;
using System.Windows;
using Dxu.ExtendedView;
using Dxu.Model;
using UI_Engine;
using UI_Engine.UI;

namespace Dxu.View
{
    /// <summary>
    /// Edits the notes of a configuration; Save writes them back into it.
    /// </summary>
    public partial class CommentWindow : DxuPopup
    {
        private readonly Views configView;
        private readonly List<NoteList> notes;

        public CommentWindow(Views configView)
        {
            InitializeComponent();
            this.configView = configView;
            notes = UIEngine.getCommentList(configView);
            NoteItems.ItemsSource = notes;
            // An empty list shows the no-notes message in place of the items.
            if (notes.Count == 0)
            {
                NoCommentMsg.Visibility = Visibility.Visible;
            }
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            // Every note is saved, changed or not; setting DialogResult then closes the window.
            foreach (var note in notes)
            {
                UIEngine.saveNewComment(configView, note);
            }
            DialogResult = true;
        }
    }
}
