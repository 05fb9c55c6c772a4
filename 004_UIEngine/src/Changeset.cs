namespace UI_Engine
{
    /// <summary>
    /// One undo or redo step: the element changed and its value before the change.
    /// </summary>
    internal class Changeset
    {
        internal ILeafElement UIElement { get; private set; }
        internal object ValueBeforeChange { get; private set; }
        internal bool isReset { get; set; }

        internal Changeset(ILeafElement uiElement, object valueBeforeChange, bool isReset = false)
        {
            UIElement = uiElement;
            ValueBeforeChange = valueBeforeChange;
            this.isReset = isReset;
        }
    }
}
