using System.Windows;

namespace Dxu.ExtendedView
{
    /// <summary>
    /// The app's dialog window: sized to its content and centred on its owner.
    /// </summary>
    public class DxuPopup : Window
    {
        public DxuPopup()
        {
            SizeToContent = SizeToContent.WidthAndHeight;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            ShowInTaskbar = false;
        }
    }
}
