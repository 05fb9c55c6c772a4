using System.Windows;
using Dxu.Code;
using Dxu.ExtendedView;

namespace Dxu.View
{
    /// <summary>
    /// Asks for the address of a device to add, and optionally its HTTP port.
    /// </summary>
    public partial class AddDeviceDialogView : DxuPopup
    {
        public AddDeviceDialogView()
        {
            InitializeComponent();
            Port.Value = SettingsManager.CurrentSettings.DEVICE_HTTP_PRIMARY_PORT;
            Loaded += (sender, e) => Ip.Focus();
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
