/*
 * Hosts the firmware update panel as a plugin window that reports, through CanWorkOffline, that it
 * cannot work offline.
 */
using System.Windows;
using System.Windows.Media.Animation;
using DXU_SDK;

namespace FirmwareUtility
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : PluginWindow
    {
        public MainWindow()
        {
            InitializeComponent();
        }

        public override bool CanWorkOffline
        {
            get { return false; }
        }
    }
}
