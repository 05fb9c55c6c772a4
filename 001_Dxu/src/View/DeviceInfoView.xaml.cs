using System.Windows;
using System.Windows.Input;
using DevExpress.Xpf.WindowsUI.Navigation;
using Dxu.Model;
using Dxu.Utility;

namespace Dxu.View
{
    public partial class DeviceInfoView : System.Windows.Controls.UserControl, INavigationAware
    {
        private DeviceInfo deviceInfo;
        public DeviceInfoView()
        {
            InitializeComponent();
            this.Loaded += DeviceInfoView_Loaded;
        }

        /// <summary>
        /// Sets the focus to this control so that we can capture key press events properly.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DeviceInfoView_Loaded(object sender, RoutedEventArgs e)
        {
            this.Focus();
        }

        /// <summary>
        /// Binds the view to the device passed as navigation parameter.
        /// </summary>
        /// <param name="e"></param>
        public void NavigatedTo(NavigationEventArgs e)
        {
            // Any other parameter leaves the previous DataContext in place.
            if (e != null && e.Parameter != null && e.Parameter is DeviceInfo)
            {
                // Set the device url the DeviceInfo object
                this.deviceInfo = e.Parameter as DeviceInfo;
                DataContext = this.deviceInfo;
                // The detail control is given the same DeviceInfo directly.
                DeviceDetailView.DataContext = this.deviceInfo;

            }
        }

        public void NavigatingFrom(NavigatingEventArgs e)
        {
        }

        public void NavigatedFrom(NavigationEventArgs e)
        {
        }

        /// <summary>
        /// Hooked as PreviewKeyDown in XAML, so Backspace is seen while tunnelling, before child
        /// controls handle it.
        /// </summary>
        private void UserControl_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Back)
            {
                WpfUtility.NavigateBack();
            }
        }
    }

}
