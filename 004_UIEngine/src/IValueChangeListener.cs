/*
 * Receives the new value of type T, flagged when it results from an undo.
 */
namespace UI_Engine
{
    internal interface IValueChangeListener<T>
    {
        void OnValueChanged(T newValue, bool isUndoAction);
    }
}
