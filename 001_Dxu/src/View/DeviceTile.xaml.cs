using DevExpress.Xpf.LayoutControl;

namespace Dxu.View
{
    /// <summary>
    /// A device in the main view's list: its DataContext is the DeviceInfo and its Tag the serial.
    /// </summary>
    public partial class DeviceTile : Tile
    {
        public DeviceTile()
        {
            InitializeComponent();
        }
    }
}
