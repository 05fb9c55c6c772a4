/*
 * Hosts the dashboard for one device. NavigatedTo takes either a DeviceInfo or the path of a saved
 * device file, which it unzips and parses into a DeviceInfo, and hands it to UpdateInfo.
 * UpdateInfo passes the device to the tiles as a navigation parameter and sets the shared
 * DxuHelper connection state (URL plus Online, File or Offline type). It then starts a background
 * fetch of the configuration view and queues the plugin tiles. The fetched view comes back on the
 * dispatcher, where OnViewReady stores it and enables the tiles, or OnError logs the failure and
 * navigates back.
 */
using System;
using System.CodeDom.Compiler;
using System.Net;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Animation;
using DevExpress.Xpf.WindowsUI.Navigation;
using DevExpress.Xpf.LayoutControl;
using Dxu.Code;
using Dxu.Model;
using Dxu.Utility;
using UI_Engine;
using UI_Engine.UI;
using DevExpress.Xpf.Core;
using log4net;
using VncClient;

namespace Dxu.View
{
    /// <summary>
    /// Interaction logic for DesktopConfigurationUtilityView.xaml
    /// </summary>
    public partial class DesktopConfigurationUtilityView : UserControl, INavigationAware
    {
        /// <summary>
        /// Last non-null device given to UpdateInfo; RemoteControl_Click reads its URL, IPv4
        /// address and VNC port from here.
        /// </summary>
        private DeviceInfo info;

        private static readonly ILog log = LogManager.GetLogger(typeof(DesktopConfigurationUtilityView));

        public DesktopConfigurationUtilityView()
        {
            InitializeComponent();
            // Taking focus on load lets the PreviewKeyDown handler see Backspace without the user
            // clicking into the view first.
            Loaded += DesktopConfigurationUtilityView_Loaded;
        }

        /// <summary>
        /// Call this before navigating to this view
        /// </summary>
        public void EnableTiles()
        {
            //setting the visibility didnt worked, instead setting enable was working can be revisited later
            DeviceConfigTile.IsEnabled = true;
            RemoteControlTile.IsEnabled = true;
        }
        /// <summary>
        /// Call this before navigating to this view
        /// </summary>
        public void DisableTiles()
        {
            //setting the visibility didnt worked, instead setting enable was working can be revisited later!
            DeviceConfigTile.IsEnabled = false;
            RemoteControlTile.IsEnabled = false;
        }
        void DesktopConfigurationUtilityView_Loaded(object sender, RoutedEventArgs e)
        {
            Focus();
        }

        #region INavigationAware Members

        public void NavigatedTo(NavigationEventArgs e)
        {
            // Two parameter shapes are handled: a DeviceInfo for a known device, or a string path
            // to a saved file; any other parameter leaves the view unchanged.
            if (e != null && e.Parameter != null && e.Parameter is DeviceInfo)
            {
                UpdateInfo(e.Parameter as DeviceInfo);
            }
            else if (e != null && e.Parameter != null && e.Parameter is String)
            {
                String filePath = e.Parameter as String;
                if (!String.IsNullOrWhiteSpace(filePath))
                {
                    // The saved file is a zip whose contents are read back as XML, opened with the
                    // password cached for that path.
                    String dxuFileXml = Dxu.Utility.StringUtil.getZipContents(filePath, SettingsManager.GetCachedPassword(filePath));
                    if (!String.IsNullOrWhiteSpace(dxuFileXml))
                    {
                        try
                        {
                            DeviceInfo info = DeviceInfo.loadFromFile(dxuFileXml);
                            if (info != null)
                            {
                                info.FilePath = filePath;
                                // Keeping the source path on the DeviceInfo is what makes
                                // UpdateInfo choose the File connection type instead of Offline.
                                info.FilePassword = SettingsManager.GetCachedPassword(filePath);
                                UpdateInfo(info);
                            }
                        }
                        catch (Exception ex)
                        {
                            // The message box and back navigation are queued, so they run after
                            // NavigatedTo has returned rather than in the middle of it.
                            this.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                MessageBox.Show(Dxu.Properties.Resources.cannotLoadFile + ex.Message);
                                WpfUtility.NavigateBack();
                            }));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reached from the dispatcher callback in GetConfigView when the status is classed
        /// OTHER_FAIL; logs the details, shows a generic message and leaves the view.
        /// </summary>
        private void OnError(string errorMessage, string URL, HttpStatusCode ResponseCode)
        {
            log.Error(String.Format("message: {0}\nurl: {1}\nresponse code: {2}",
                errorMessage, URL, ResponseCode));
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                DXMessageBox.Show(Dxu.Properties.Resources.someErrorOccurred, Dxu.Properties.Resources.cannotLoadFile);
                WpfUtility.NavigateBack();
            }));

        }

        public void UpdateInfo(DeviceInfo info)
        {
            DevExpress.Xpf.WindowsUI.Navigation.Navigation.SetNavigationParameter(DeviceInfoTile, info);
            DevExpress.Xpf.WindowsUI.Navigation.Navigation.SetNavigationParameter(DeviceConfigTile, info);

            // A non-blank PreferedHttpUrl marks the device as reachable, which enables remote
            // control and loads every plugin, not only the offline-capable ones.
            if (info != null && !String.IsNullOrWhiteSpace(info.PreferedHttpUrl))
            {
                RemoteControlTile.IsEnabled = true;
                RemoteControlTile.Visibility = Visibility.Visible;
                DxuHelper.DeviceURL = info.PreferedHttpUrl;
                DxuHelper.Type = ConnectionTypes.Online;
                GetConfigView(info);

                LoadPlugins(true);
            }
            else
            {
                RemoteControlTile.IsEnabled = false;
                RemoteControlTile.Visibility = Visibility.Collapsed;

                DxuHelper.DeviceURL = null;
                // With no URL, a device loaded from a file is File and anything else is Offline; a
                // null info also ends up Offline.
                DxuHelper.Type = info?.FilePath != null ? ConnectionTypes.File : ConnectionTypes.Offline;
                GetConfigView(info);


                LoadPlugins(false);
            }

            if (info != null)
            {
                // Only a non-null info replaces the stored device and the detail view's data, so a
                // null call keeps the previous device shown.
                this.info = info;
                DeviceDetailView.DataContext = info;
                // The plugins read the shown device's model, OS and firmware from here.
                DxuHelper.DevInfo = info.core;
            }
        }

        /// <summary>
        /// Runs on the UI thread once GetConfigView has produced a view; if DisableTiles was called
        /// before navigating, the tiles stay disabled until this point.
        /// </summary>
        void OnViewReady(UI_Engine.UI.Views view)
        {
            //Page containing current view
            DxuHelper.CurrentView = view;
            EnableTiles();
        }
        //Only used when first loading the page
        public void LoadPlugins(Boolean loadOnlinePlugins)
        {
            // Tile creation is queued on the main window's dispatcher so it happens on the UI
            // thread; each call appends tiles to MainTileLayout without removing earlier ones.
            WpfUtility.MainWindow.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (WpfUtility.MainWindow.Plugins != null && WpfUtility.MainWindow.Plugins.Length > 0)
                {
                    foreach (var pluginType in WpfUtility.MainWindow.Plugins)
                    {
                        if (pluginType != null)
                        {
                            try
                            {
                                // Each type needs a public parameterless constructor and must be a
                                // PluginWindow. On failure the error is logged and the view
                                // navigates back once, skipping the remaining types.
                                var plugin = (DXU_SDK.PluginWindow)Activator.CreateInstance(pluginType);

                                // In Offline or File mode only plugins reporting CanWorkOffline
                                // get a tile.
                                if (loadOnlinePlugins || plugin.CanWorkOffline)
                                {
                                    PluginTile tile = new PluginTile(plugin);
                                    MainTileLayout.Children.Add(tile);
                                }
                            }
                            catch (Exception ex)
                            {
                                log.Error(ex);
                                WpfUtility.NavigateBack();
                                break;
                            }
                        }
                    }
                }
            }));
        }
        public void NavigatingFrom(NavigatingEventArgs e)
        {
        }

        public void NavigatedFrom(NavigationEventArgs e)
        {
        }

        #endregion

        /// <summary>
        /// Uses the device stored by UpdateInfo and opens a VNC window owned by the main window.
        /// </summary>
        private void RemoteControl_Click(object sender, EventArgs e)
        {
            DxuHelper.DeviceURL = info.PreferedHttpUrl;

            RemoteControl vncClient = new RemoteControl(info.IPv4Add, info.VncPort);
            vncClient.Owner = WpfUtility.MainWindow;
            vncClient.Show();
        }

        private void UserControl_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // The preview event arrives before child controls handle the key, so Backspace
            // anywhere in the view goes back.
            if (e.Key == Key.Back)
            {
                WpfUtility.NavigateBack();
            }
        }

        /// <summary>
        /// Fetches the configuration view on a separate thread so a slow device does not block the
        /// window; a null device starts nothing.
        /// </summary>
        private void GetConfigView(DeviceInfo deviceInfo)
        {
            // Written by the worker thread and read in the callback it queues after the
            // assignment.
            HttpStatusCode status = 0;
            if (deviceInfo != null)
            {
                var thread = new Thread(() =>
                {
                    Views configView;
                    // The dispatcher is passed in for the device code's UI work; the returned view
                    // may be null, which the callback checks.
                    status = deviceInfo.GetConfigView(Dispatcher, false, out configView);
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        if (configView != null)
                        {
                            OnViewReady(configView);
                        }

                        // Both checks run independently, so a view can be shown and a failure
                        // still trigger OnError, which navigates back.
                        if (DXU_SDK.CommManager.ResponseType(status) == DXU_SDK.HttpStatusType.OTHER_FAIL)
                        {
                            OnError(String.Format("Error {0}", status.ToString()), deviceInfo.IPv4Add, status);
                        }
                    }));
                });

                // WPF objects created on this thread require a single-threaded apartment.
                thread.SetApartmentState(ApartmentState.STA);
                thread.Start();
            }
        }
    }
}
