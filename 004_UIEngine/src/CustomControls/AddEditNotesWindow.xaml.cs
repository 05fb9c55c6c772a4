/*
 * A dialog for viewing and editing the note attached to one element, found by ElementID. When it
 * loads, it walks the view XML held in Config to map every element id to its label, and uses that
 * map to title the window. It also fills the text box with the element's current note. OK saves
 * the text through Config.AddOrEditNote and then tells each element registered under that id to
 * refresh. ElementID and Config must be set before the window is shown, because the Loaded handler
 * reads both.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Xml;
using UI_Engine.SchemaV1;

namespace UI_Engine.CustomControls
{
	/// <summary>
	/// Interaction logic for AddEditNotesWindow.xaml
	/// </summary>
	public partial class AddEditNotesWindow : Window
	{
		public string ElementID { get; set; }
        public Configuration Config { get; set; }

        /// <summary>
        /// Maps each element id in the view XML to its label. It is filled by traverseNodes, and
        /// Dictionary.Add throws if the same id appears twice.
        /// </summary>
        public Dictionary<string, string> Nodes = new Dictionary<string, string>();
        public string NodeTitle;

        public AddEditNotesWindow()
        {
            InitializeComponent();
            this.Loaded += new RoutedEventHandler(AddEditNotesWindow_Loaded);
        }

        void AddEditNotesWindow_Loaded(object sender, RoutedEventArgs e)
        {
            GetNodeDictionary();
            // An id with no entry leaves the default window title unchanged.
            if (Nodes.TryGetValue(ElementID, out NodeTitle))
            {
                if (NodeTitle != null)
                {
                    this.Title = (NodeTitle.Trim() + " Comments");
                }
            }
            Comment.Text = GetNoteById();
            Comment.Focus();
        }

        private void GetNodeDictionary()
        {
            traverseNodes(Config.ViewNode.ChildNodes);
        }

        /// <summary>
        /// Walks the tree depth-first. Nodes without an id attribute are skipped, but their
        /// children are still visited, so ids at any depth are collected.
        /// </summary>
        private void traverseNodes(XmlNodeList nodes)
        {
            foreach (XmlNode node in nodes)
            {
                if (node.Attributes != null && node.Attributes["id"] != null) { Nodes.Add(node.Attributes["id"].Value, I18N.GetLabel(node)); }
                traverseNodes(node.ChildNodes);
            }
        }


        /// <summary>
        /// Returns the Note of the first element registered under ElementID, because the loop
        /// returns on its first pass. It returns null when the id is unregistered or its list is
        /// null or empty.
        /// </summary>
        private string GetNoteById()
        {
            if (Config.ContextMenu.notableElements.ContainsKey(ElementID))
            {
                List<IDxuElement> ide = Config.ContextMenu.notableElements[ElementID];

                if (ide != null && ide.Count > 0)
                {
                    foreach (IDxuElement idxuElement in ide)
                    {
                        return idxuElement.Note;
                    }
                }
            }
            return null;
        }

        private void Ok_Button_Click(object sender, RoutedEventArgs e)
        {
            string comment = Comment.Text;

            if (Config != null)
            {
                // The note is stored before the elements are notified, so their OnNoteChanged
                // handlers read the new text.
                Config.AddOrEditNote(ElementID, comment);

                if (Config.ContextMenu.notableElements.ContainsKey(ElementID))
                {
                    List<IDxuElement> ide = Config.ContextMenu.notableElements[ElementID];

                    if (ide != null && ide.Count > 0)
                    {
                        // Every element sharing the id is refreshed. For example, a Page hides its
                        // header comment icon when the saved text is blank.
                        foreach (IDxuElement idxuElement in ide)
                        {
                            idxuElement.OnNoteChanged();
                        }
                    }
                }
            }
            Close();
        }

        private void Cancel_Button_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
