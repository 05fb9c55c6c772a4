using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.LayoutControl;
using DevExpress.Xpf.WindowsUI;
using DevExpress.Xpf.WindowsUI.Navigation;
using Dxu.Code;
using Dxu.Model;
using Dxu.Properties;
using Dxu.Utility;
using DXU_SDK;
using log4net;
using log4net.Repository.Hierarchy;
using UI_Engine.UI;

namespace Dxu.View
{
    public partial class MainView : UserControl
    {
        private Dxu.Code.DeviceListManager DeviceManager;

        /// <summary>
        /// Static, so the command-line file opens only once per process, even when MainView loads
        /// again after navigating back.
        /// </summary>
        private static bool FirstLoad = true;

        private static readonly ILog log = LogManager.GetLogger(typeof(MainView));

        public MainView()
        {
            this.InitializeComponent();
            this.Loaded += MainView_Loaded;
        }

        private void MainView_Loaded(Object sender, RoutedEventArgs e)
        {
            // Reset the current Device url to null because UI engine set it last is if I return from a device to the main menu
            DxuHelper.DeviceURL = null;
            DxuHelper.CurrentView = null;
            DxuHelper.Type = Dxu.ConnectionTypes.None;

            // Setup the Device manager which also used by SdkHelper
            this.Dispatcher.BeginInvoke((Action)(() =>
            { 
                // Queued on the dispatcher, so DeviceManager is still null for the rest of this
                // Loaded handler.
                DeviceManager = new Dxu.Code.DeviceListManager(AvailableDevicesText, DeviceList, Dispatcher);
            }));

            // Load a configuration on first load
            if (FirstLoad)
            {
                FirstLoad = false;

                // args[0] is the executable path. args[1], when present, is a file to open and is
                // ignored if it does not exist.
                string[] args = Environment.GetCommandLineArgs();

                if (args != null && args.Length > 1)
                {
                    var file = args[1];

                    if (!String.IsNullOrWhiteSpace(file)
                        && File.Exists(file))
                    {
                        LoadFile(file);
                    }
                    
                }
            }
        }

        public void RefreshHeader()
        {            

            // Marshalled to the UI thread, so this may be called from a background thread.
            this.Dispatcher.BeginInvoke((Action)(() =>
            { 
                // for any devices that were not readded during discovery remove them from the list.
                DeviceManager.RefreshDeviceList();

                // Set the header to the correct number of devices
                DeviceManager.SetHeader();
            }));
        }


        private void Search_Click(object sender, RoutedEventArgs e)
        {
            BusyIndicator.DeferedVisibility = true;
            DeviceManager.Reset();
            DeviceManager.DiscoveryListenerThread = new Thread(DiscoveryListenerThreadDelegate);
            // A background thread, so an unfinished wait does not keep the process alive on exit.
            DeviceManager.DiscoveryListenerThread.IsBackground = true;
            DeviceManager.DiscoveryListenerThread.Start();
        }

        /// <summary>
        /// This function is used to wait 5 seconds after the initial discovery call returns then we
        /// display a message box if no device were found
        /// </summary>
        private void DiscoveryListenerThreadDelegate()
        {
            bool isInterrupted = false;
            try
            {
                // 5000 ms gives discovery five seconds to report devices before the count is
                // checked.
                Thread.Sleep(5000);
                isInterrupted = false;
            }
            catch (Exception ex)
            {
                log.Error(ex);
                // An interrupted wait (Thread.Interrupt raises ThreadInterruptedException) hides
                // the indicator without the "no devices" message.
                isInterrupted = true;
            }

            // Use the dispatch thread to use DXU controls
            this.Dispatcher.BeginInvoke((Action)(() =>
            {
                // The indicator is hidden in both cases, and Count is read on the UI thread.
                BusyIndicator.DeferedVisibility = false;

                if (!isInterrupted)
                {
                    if (DeviceManager.Count < 1)
                    {
                        DXMessageBox.Show(Properties.Resources.sameSubNetErrorMsg, Properties.Resources.noDevicesDiscovered);
                    }
                }
            })); 
        }

        private void Add_Click(object sender, RoutedEventArgs e)
        {
            var addDevice = new AddDeviceDialogView();
            addDevice.Owner = WpfUtility.MainWindow;
            var dialogResult = addDevice.ShowDialog();
            // ShowDialog returns false or null on cancel; only true adds a device.
            if (dialogResult.HasValue && dialogResult.Value == true)
            {
                // Ideally we would know the exact device type so instead of creating a new device url
                // we could update the DeviceList using name and display grid if the device exist already
                // seams wrong but if it already exist its ok
                DeviceUrl url = new DeviceUrl()
                {
                    ChannelType = UrlType.WIFI,
                    HttpPort = Equals(addDevice.IsCustomPort.IsChecked, true) ? Convert.ToInt32(addDevice.Port.Value) : SettingsManager.CurrentSettings.DEVICE_HTTP_PRIMARY_PORT,
                    VncPort = SettingsManager.CurrentSettings.DEVICE_VNC_PRIMARY_PORT,
                    IPv4Address = addDevice.Ip.Text,
                    IsConnected = false,
                    IsManuallyAdded = true
                };

                // The HTTP port comes from the dialog only when its custom-port box is checked.
                // Equals treats an unchecked or null IsChecked as false.
                Dxu.Code.DeviceListManager.AddDevice(url, true);
            }
        }

        /// <summary>
        /// Adds all the offline plugin at runtime
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        internal void OfflinePluginList_Initialized(object sender, EventArgs e)
        {
            if (WpfUtility.MainWindow.Plugins != null && WpfUtility.MainWindow.Plugins.Length > 0)
            {
                foreach (Type pluginType in WpfUtility.MainWindow.Plugins)
                {
                    if (pluginType != null)
                    {
                        try
                        {
                            // Each plugin is instantiated here only to read CanWorkOffline, Title
                            // and Icon, and a fresh instance is made when its tile is clicked. A
                            // type that is not a PluginWindow, or whose constructor throws, is
                            // logged and skipped.
                            PluginWindow plugin = (PluginWindow)Activator.CreateInstance(pluginType);

                            // As this is a plugin for offline use significantly simplify things by combining work and getting the tile we need in one step
                            if (plugin.CanWorkOffline)
                            {
                                var tile = new Tile()
                                {
                                    Header = plugin.Title,
                                    FontSize = 15,
                                    Tag = pluginType,
                                    Background = new SolidColorBrush(AppConsts.blueTileColor),
                                    Margin = new Thickness(0, 0, 0, 20),
                                    Content = new Image()
                                    {
                                        Source = plugin.Icon,
                                        Stretch = Stretch.Uniform,
                                        Height = 60
                                    }
                                };

                                tile.Click += PluginTile_Click;
 
                                // Index 1 keeps the Load configuration tile first, so plugins
                                // appear in reverse order. For example, [A, B] gives Load
                                // configuration, B, A.
                                OfflinePluginList.Children.Insert(1, tile);
                            }
                        }
                        catch (Exception ex)
                        {
                            log.Error(ex);
                            log.Error(Properties.Resources.cannotInitializePluginWindow);
                        }
                    }
                }
            }
        }

        private void PluginTile_Click(object sender, EventArgs e)
        {
            var tile = sender as Tile;
            if (tile != null)
            {
                var pluginType = tile.Tag as Type;
                if (pluginType != null)
                {
                    try
                    {
                        // Each click opens a new modal instance owned by the main window. Failures
                        // are only logged, not shown.
                        var window = Activator.CreateInstance(pluginType) as PluginWindow;
                        window.Owner = WpfUtility.MainWindow;
                        window.ShowDialog();
                    }
                    catch (Exception ex)
                    {
                        log.Error(ex);
                    }
                }

            }
        }

        private void LoadConfig_Click(object sender, EventArgs e)
        {
            // Create OpenFileDialog 
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();

            // Set filter for file extension and default file extension 
            dlg.FileName = "Configuration"; // Default file name

            // Default file extension
            dlg.DefaultExt = ".dxu";

            // Filter files by extension 
            dlg.Filter = "Configuration Files (*.dxu)|*.dxu";

            // Show open file dialog box
            Nullable<bool> result = dlg.ShowDialog();

            // Process open file dialog box results
            if (result == true)
            {
                
                // Open document
                LoadFile(dlg.FileName);
            }
        }

        private void LoadFile(String fileName)
        {
            // Requires this view to be hosted in a NavigationFrame. The path goes as the
            // navigation parameter to DesktopConfigurationUtilityView.
            var frame = DevExpress.Xpf.Core.Native.LayoutHelper.FindParentObject<NavigationFrame>(this);
            frame.Navigate("DesktopConfigurationUtilityView", fileName);
        }


        internal void MainWindow_Closing(object sender, CancelEventArgs e)
        {
            var frame = DevExpress.Xpf.Core.Native.LayoutHelper.FindParentObject<NavigationFrame>(this);
            // Logs the full type name of whatever page the frame shows at closing.
            log.Info(frame.Content.GetType().FullName);
        }


    }
}
