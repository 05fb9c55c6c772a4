using UI_Engine.UI;

namespace UI_Engine
{
    /// <summary>
    /// To Label a component, just implement this interface and set the LabelElement to a Label control
    /// </summary>
    internal interface ILableable
    {
        /// <summary>
        /// The label control shown for this element.
        /// </summary>
        JustLabel LabelElement { get; set; }
    }
}
