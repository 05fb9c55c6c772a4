/*
 * A user control that loads its XAML and applies the shared individual margin and padding from
 * AppConsts.
 */
using System.Windows;
using System.Windows.Controls;

namespace UI_Engine.CustomControls
{
    /// <summary>
    /// Interaction logic for ToggleBox.xaml
    /// </summary>
    public partial class ToggleBox : UserControl
    {
        public ToggleBox()
        {
            InitializeComponent();
            Margin = new Thickness(AppConsts.INDIVIDUAL_MARGIN);
            Padding = new Thickness(AppConsts.INDIVIDUAL_PADDING);
        }
    }
}
