/*
 * Plain holder that pairs a label and note text with an id; the empty constructor leaves all three
 * null.
 */
namespace Dxu.Model
{
    public class NoteList
    {
        public string Label { get; set; }
        public string Notes { get; set; }

        public string id { get; set; }
        public NoteList(string Label, string Note, string id)
        {
            this.Label = Label;
            this.Notes = Note;
            this.id = id;
        }
        public NoteList() { }
    }
}
