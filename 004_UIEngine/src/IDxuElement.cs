using UI_Engine.CustomControls;
using UI_Engine.UI;

namespace UI_Engine
{
    /// <summary>
    /// Interface for basic _element
    /// A IElement is an object that can be viewed as a separate entity
    /// </summary>
    internal interface IDxuElement : ITrackable
    {
        DxuId DxuId { get; }
        Configuration Config { get; }
        string Note { get; }
        void OnNoteChanged();
        void ClearValueAction();
    }
}
