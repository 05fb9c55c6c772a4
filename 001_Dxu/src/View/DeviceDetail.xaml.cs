using System.Windows.Controls;

namespace Dxu.View
{
    /// <summary>
    /// Shows the DeviceInfo that is its DataContext.
    /// </summary>
    public partial class DeviceDetail : UserControl
    {
        public DeviceDetail()
        {
            InitializeComponent();
        }
    }
}
