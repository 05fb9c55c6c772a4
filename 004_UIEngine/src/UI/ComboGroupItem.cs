namespace UI_Engine.UI
{
    /// <summary>
    /// One entry of a union drop-down: its text, the header it is grouped under, and the union
    /// value it stands for.
    /// </summary>
    internal class ComboGroupItem
    {
        public string Name { get; set; }
        public string Group { get; set; }
        public GroupedObject Tag { get; set; }
        public bool IsSelected { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
