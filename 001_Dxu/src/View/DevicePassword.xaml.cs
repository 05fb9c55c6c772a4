using System.Windows;
using Dxu.ExtendedView;

namespace Dxu.View
{
    /// <summary>
    /// Asks for a device's password. ShowDialog gives true when one was entered; it is then in Credential.
    /// </summary>
    public partial class DevicePassword : DxuPopup
    {
        public string Credential { get; private set; }

        public DevicePassword(string hostOrSerial, bool isFailed)
        {
            InitializeComponent();
            Device.Text = hostOrSerial;
            // isFailed: the password given before was refused.
            if (isFailed)
            {
                FailedMessage.Visibility = Visibility.Visible;
            }
            Loaded += (sender, e) => PasswordText.Focus();
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(PasswordText.Password))
            {
                Credential = PasswordText.Password;
                DialogResult = true;
            }
        }
    }
}
