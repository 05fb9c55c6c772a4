/*
 * Told that a value changed, without the value itself, and whether it came from an undo.
 */
namespace UI_Engine
{
    internal interface IValueChangeObserver
    {
        void OnValueChanged(bool isUndoAction);
    }
}
