using System;
using System.ComponentModel;
using System.Windows;
using DevExpress.Utils.Localization;
using DevExpress.Xpf.Core;
using Dxu.Utility;
using Dxu.View;

namespace Dxu
{
    /// <summary>
    /// The main window. Its title is the one App looks for to bring a running instance to the front.
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// The plugin types App loaded; null until they arrive.
        /// </summary>
        public Type[] Plugins { get; private set; }

        /// <summary>
        /// The file that AvalancheDeviceConfigurationsView opens.
        /// </summary>
        public string AvalancheFilePath { get; set; }

        public MainWindow()
        {
            InitializeComponent();
            DxuNavigationFrame.Navigate("MainView", null);
        }

        public void LoadPlugins(Type[] plugins)
        {
            Plugins = plugins;
            // A MainView shown before the plugins arrived found none: it gets its offline tiles now.
            var mainView = DxuNavigationFrame.Content as MainView;
            if (mainView != null)
            {
                mainView.OfflinePluginList_Initialized(mainView.OfflinePluginList, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Reloads the strings of the message box buttons and of this window in the current UI culture.
        /// </summary>
        public static void PopulateStringTableForLocalization()
        {
            XtraLocalizer<DXMessageBoxStringId>.Active = new CustomDXMEssageBoxLocalizeer();
            if (WpfUtility.MainWindow != null)
            {
                WpfUtility.MainWindow.SettingsButton.Content = Properties.Resources.settings;
            }
        }

        private void Settings_Click(object sender, RoutedEventArgs e)
        {
            DxuNavigationFrame.Navigate("DeviceConfigUtilitySettingsView", null);
        }

        private void MainWindow_Closing(object sender, CancelEventArgs e)
        {
            // The current view may keep the window open, e.g. to save changes first.
            var closeAware = DxuNavigationFrame.Content as ICloseAware;
            var mainView = DxuNavigationFrame.Content as MainView;
            if (closeAware != null)
            {
                closeAware.MainWindow_Closing(sender, e);
            }
            else if (mainView != null)
            {
                mainView.MainWindow_Closing(sender, e);
            }
        }
    }
}
