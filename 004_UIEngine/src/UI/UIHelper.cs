/*
 * Styles an element's label to show its value state. CheckColor picks the modified or unmodified
 * colour from IsRevised. CheckFont compares the Bean's Value with its FactoryValue, setting italic
 * or normal type and recolouring the parent of the element's leaf container. Both do nothing when
 * the element or its label is null.
 */
using System.Windows;
using DevExpress.Xpf.Core;

namespace UI_Engine.UI
{
    class UIHelper
    {
        internal static void CheckColor(ILeafElement leafElement)
        {
            // Elements without an attached label are left unstyled.
            if (leafElement != null&&leafElement.LabelElement!=null)
            {
                if (leafElement.IsRevised)
                {
                    leafElement.LabelElement.Foreground = AppConsts.MODIFIED_COLOR ;
                }
                else
                {
                    leafElement.LabelElement.Foreground =AppConsts.UNMODIFIED_COLOR;
                }
            }
        }
        
        internal static void CheckFont(ILeafElement leafElement)//checks if the switch elements are modified from their original
        {
            if (leafElement != null && leafElement.LabelElement != null)
            {
                // FactoryValue.Equals(Value) decides the style. Equal gives normal type and the
                // unmodified colour on the container's parent; different gives italic and the
                // modified colour.
                if (leafElement.Bean.FactoryValue.Equals(leafElement.Bean.Value))
                {
                    leafElement.LabelElement.FontStyle = FontStyles.Normal;
                    // The leaf container is looked up only for visual elements. When that
                    // container has no parent, only the label's font changes.
                    if (leafElement is FrameworkElement)
                    {
                        ILeafContainer leafContainer = LeafElements.GetLeafContainer(leafElement);
                        if (leafContainer.Parent != null)
                        {
                            leafContainer.Parent.Foreground = AppConsts.UNMODIFIED_COLOR;
                        }
                    }
                }
                else
                {
                    leafElement.LabelElement.FontStyle = FontStyles.Italic;
                    if (leafElement is FrameworkElement)
                    {
                        ILeafContainer leafContainer = LeafElements.GetLeafContainer(leafElement);
                        if (leafContainer.Parent != null)
                        {
                            leafContainer.Parent.Foreground = AppConsts.MODIFIED_COLOR;
                        }
                    }
                }
            }
        }
    }
}
