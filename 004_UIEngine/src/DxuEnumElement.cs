namespace UI_Engine
{
    /// <summary>
    /// One entry of an enumeration: its label and number.
    /// </summary>
    internal class DxuEnumElement
    {
        internal string Label { get; set; }
        internal long Value { get; set; }

        internal DxuEnumElement(string label, long value)
        {
            Label = label;
            Value = value;
        }
    }
}
