/*
 * Small control bound to one DeviceInfo; the DeviceInfo property reads the current DataContext
 * back, so it is null when the context holds anything else.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Dxu.Model;

namespace Dxu.View
{
    /// <summary>
    /// Interaction logic for ShortDeviceInfo.xaml
    /// </summary>
    [SuppressMessage("Microsoft.Interoperability", "CA1405:ComVisibleTypeBaseTypesShouldBeComVisible")]
    public partial class ShortDeviceInfo : UserControl
    {
        public DeviceInfo DeviceInfo
        {
            get
            {
                return this.DataContext as DeviceInfo;
            }
        }
        public ShortDeviceInfo(DeviceInfo deviceInfo)
        {
            InitializeComponent();
            this.DataContext = deviceInfo;
        }
    }
}
