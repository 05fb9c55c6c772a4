/*
 * A settings page that lets the user edit a cloned copy of the current settings and saves it
 * through SettingsManager.SerializeAndRefresh when the page is navigated away from. If saving
 * throws, the error is shown in a message box. The theme and language combo boxes take their
 * initial selection from that clone. Changing the language switches the thread cultures and
 * refreshes the localized UI and each listed device. Edits to the advanced fields raise a one-time
 * warning, which is suppressed while the reset button writes default values.
 */
using System;
using System.Globalization;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using DevExpress.Utils.Localization;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.WindowsUI.Navigation;
using Dxu.Code;
using Dxu.Model;
using Dxu.Properties;
using Dxu.Utility;
using UI_Engine;

namespace Dxu.View
{
    public partial class DeviceConfigUtilitySettingsView : UserControl, INavigationAware
    {
        /// <summary>
        /// Set after the advanced-settings warning has been shown, so EditValueChanged shows it at
        /// most once for each instance of this view.
        /// </summary>
        private bool showedWarning;
        /// <summary>
        /// True only while ResetSettingsClicked writes default values, so those programmatic edits
        /// do not trigger the warning.
        /// </summary>
        private bool isReset = false;

        public DeviceConfigUtilitySettingsView()
        {
            // Installs a custom localizer for DevExpress message box strings before the view's
            // components are created.
            XtraLocalizer<DXMessageBoxStringId>.Active = new CustomDXMEssageBoxLocalizeer();
           
            this.InitializeComponent();
            this.Loaded += DeviceConfigUtilitySettingsView_Loaded;
 
            // Set the version
            var version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();

            About.Text = "© 2016 Velrara ADC, Inc., Version: " + version ;

            showedWarning = false;
        }

        /// <summary>
        /// Sets the focus to this control so that we can capture key press events properly.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DeviceConfigUtilitySettingsView_Loaded(object sender, RoutedEventArgs e)
        {
            this.Focus();
        }

        public void NavigatedTo(NavigationEventArgs e)
        {
            // Binding to a clone keeps edits out of CurrentSettings until NavigatedFrom saves
            // them.
            DataContext = SettingsManager.CurrentSettings.clone();
        }


        public void NavigatedFrom(NavigationEventArgs e)
        {
            try
            {
                var settings = DataContext as DxuSettings;
                if (settings != null)
                {
                    // Runs on every departure from the page, even when nothing was changed.
                    SettingsManager.SerializeAndRefresh(settings);
                }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(Properties.Resources.canotSaveConfigurationFile + ex.Message);
            }
        }

        public void NavigatingFrom(NavigatingEventArgs e)
        {
        }

        /// <summary>
        /// Selects the theme entry that matches the current settings.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ThemeComboLoaded(object sender, RoutedEventArgs e)
        {
            var combo = sender as ComboBoxEdit;
            // Searches only when nothing is selected yet. The first item whose Tag string equals
            // THEME_NAME is selected. If no item matches, the combo stays unselected.
            if (combo != null && combo.SelectedIndex == -1)
            {
                foreach (ComboBoxEditItem item in combo.Items)
                {
                    if (string.Equals(item.Tag as string, (DataContext as DxuSettings).THEME_NAME))
                    {
                        item.IsSelected = true;
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Updates display text when the change language combo box selectio is changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void LanguageChanged(object sender, RoutedEventArgs e)
        { 
            var combo = sender as ComboBoxEdit;
            if (combo != null)
            {
                var item = combo.SelectedItem as ComboBoxEditItem;
                if (item != null)
                {
                    var selectedLocale = item.Tag as string;
                    if (!string.IsNullOrWhiteSpace(selectedLocale))
                    {
                        (DataContext as DxuSettings).LOCALE_NAME = selectedLocale;

                        // change the display name culture culture
                        Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = new CultureInfo(selectedLocale);

                        // do localization things and update UI
                        UIEngine.RefreshLocale();
                        // Device views are rebuilt after the locale refresh so they pick up the
                        // new culture. The string table is then repopulated.
                        ResetDeviceInfo();

                        MainWindow.PopulateStringTableForLocalization();

                    }
                }
            }
        }

        private void ResetDeviceInfo()
        {
            foreach (var device in DeviceListManager.DeviceList)
            {
                device.ResetXmlAndView();
            }
        }

        /// <summary>
        /// Fills the language combo box with the available cultures and selects the current one.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void LanguageComboLoaded(object sender, RoutedEventArgs e)
        {
            var combo = sender as ComboBoxEdit;
            // Items are added only when the list is empty, so repeated Loaded events do not add
            // duplicate entries.
            if (combo != null && combo.Items == null || combo.Items.Count < 1)
            {
                foreach (CultureInfo culture in WpfUtility.AvailableCultures)
                {
                    var item = new DevExpress.Xpf.Editors.ComboBoxEditItem();
                    // Capitalizes the first letter of the native name and appends the English
                    // name. For example, "français" becomes "Français [French]".
                    item.Content = char.ToUpper(culture.NativeName[0]) + culture.NativeName.Substring(1) + " [" + culture.EnglishName + "]";
                    item.Tag = culture.Name;

                    // The culture whose Name exactly matches LOCALE_NAME is preselected. The
                    // comparison is ordinal and case-sensitive.
                    if (string.Equals(culture.Name, (DataContext as DxuSettings).LOCALE_NAME))
                    {
                        item.IsSelected = true;
                    }

                    combo.Items.Add(item);
                }
            }
        }

        private void UserControl_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Back)
            {
                WpfUtility.NavigateBack();
            }
        }

        private void EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            try
            {
                // Convert.ToInt32(null) returns 0, so the first assignment from an unset value
                // does not warn. A later edit, such as changing a port from 3453 to 3454, shows
                // the warning once.
                if (Convert.ToInt32(e.OldValue) != 0
                    && !showedWarning
                    && !this.isReset)
                {
                    showedWarning = true;
                    DXMessageBox.Show(Properties.Resources.advancedSettingsWarning,
                        "DXU" , MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }
            }
            catch (Exception ex)
            {
                // Because String.Empty cannot be converted to a number
            }
        }

        private void ResetSettingsClicked(object sender, RoutedEventArgs e)
        {
            if (DXMessageBox.Show(Properties.Resources.resetAdvancedSettingsWarning, "DXU",
                MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.Yes)
            {
                // The flag is raised around the assignments so that change events they raise while
                // it is set do not show the warning.
                this.isReset = true;
                // Restores the default ports (3453 for both UDP ports, 80 for HTTP, 5900 for VNC)
                // and clears the proxy, auto-discovery and logging options.
                desktopUdpPort.Value = 3453;
                deviceUdpPort.Value = 3453;
                deviceHttpPort.Value = 80;
                deviceVncPort.Value = 5900;
                enableProxy.IsChecked = false;
                enableAutoDiscovery.IsChecked = false;
                enableLogging.IsChecked = false;
                this.isReset = false;
            }
        }
    }
}
