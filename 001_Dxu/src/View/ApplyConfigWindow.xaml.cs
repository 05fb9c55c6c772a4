/*
 * A popup that sends the values edited in a configuration view to a device picked from a list. On
 * load it lists every known device that has an HTTP URL and preselects the one whose URL matches
 * the device the window was opened for. Apply first checks the license-acceptance flags in the
 * current settings. If either is unset, it may ask the device for its EULA settings on a worker
 * thread and show an EULA view that calls back into Apply_Settings. Apply_Settings sends full or
 * changed-only XML, either through the RAPI helper or over HTTP on a background thread, and routes
 * authentication statuses to a password prompt that resends CurrentXml. BusyIndicator.IsEnabled
 * serves as the shared busy flag, and every UI change from worker threads goes through the
 * Dispatcher.
 */
using DevExpress.Xpf.Core;
using System;
using System.Collections.Specialized;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Dxu.Code;
using Dxu.Model;
using Dxu.Utility;
using Dxu.ExtendedView;
using log4net;
using UI_Engine;
using System.Threading;
using Dxu;

namespace Dxu.View
{

    /// <summary>

    /// Interaction logic for ApplyConfigWindow.xaml

    /// </summary>

    public partial class ApplyConfigWindow : DxuPopup

    {

        #region Members
        private static readonly ILog log = LogManager.GetLogger(typeof(ApplyConfigWindow));
        /// <summary>
        /// FullXml is built with the getValuesXML flag set to true and DeltaXml with it set to
        /// false; the IncludeUnmodified checkbox decides which one is sent, and Apply_Settings
        /// rebuilds both before sending.
        /// </summary>
        private string FullXml;
        private string DeltaXml;
        /// <summary>
        /// Read from the device at construction and used only to preselect the matching entry in
        /// DeviceSelector.
        /// </summary>
        private readonly string URL;

        private readonly DeviceInfo devInfo;

        /// <summary>
        /// Set by ApplyConfigurationInThread before each HTTP send, so that the retry started from
        /// the password prompt can resend the same XML.
        /// </summary>
        private string CurrentXml
        {
            get;
            set;

        }

        /// <summary>
        /// Replaced by OnNewViewGenerated when a retry after authentication returns a reply.
        /// </summary>
        public UI_Engine.UI.Views ConfigView
        {
            get;
            private set;
        }

        #endregion
        #region Constructors

        public ApplyConfigWindow(UI_Engine.UI.Views configView, DeviceInfo deviceInfo)

        {
            InitializeComponent();
            Loaded += ApplyConfigWindow_Loaded;

            this.devInfo = deviceInfo;

            this.ConfigView = configView;

            URL = deviceInfo.PreferedHttpUrl;

            // These values are provisional: Apply_Settings writes the acceptance flags into the
            // config first and then regenerates both strings.
            FullXml = UIEngine.getValuesXML(ConfigView, true);

            DeltaXml = UIEngine.getValuesXML(ConfigView, false);



            // For an offline device the checkbox is hidden and checked. Apply_Settings also treats
            // a hidden checkbox as a request for full XML, so the full set is sent even if a later
            // selection change unchecks it.
            if (deviceInfo.UrlType == UrlType.OFFLINE)

            {

                IncludeUnmodified.Visibility = Visibility.Hidden;

                IncludeUnmodified.IsChecked = true;

            }

        }
        #endregion

        #region Load device list and select itself.
        /// <summary>
        /// On View Loaded
        /// Add all the configured device and select the current corresponding device from the list
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ApplyConfigWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Only devices with a non-blank HTTP URL are listed. The match uses ordinal string
            // equality, so if several devices share the URL, the last one added is selected.
            var deviceList = Code.DeviceListManager.DeviceList;
            ShortDeviceInfo curDevice = null;
            if (deviceList != null && deviceList.Length > 0)
            {
                foreach (var device in deviceList)
                {
                    if (!string.IsNullOrWhiteSpace(device.PreferedHttpUrl))
                    {
                        ShortDeviceInfo info = new ShortDeviceInfo(device);
                        DeviceSelector.Items.Add(info);

                        if (string.Equals(device.PreferedHttpUrl, URL))
                        {
                            curDevice = info;
                        }
                    }
                }
                if (curDevice != null)
                {
                    // Setting SelectedItem raises DeviceSelector_SelectionChanged, which sets the
                    // checkbox again based on the serial number.
                    DeviceSelector.SelectedItem = curDevice;
                }
            }
        }

        #endregion

        /// <summary>
        /// Adds a request header for each of the two apps whose configured key is present in the
        /// config but reads false. Only when at least one header exists does it ask the selected
        /// device for its EULA settings.
        /// </summary>
        private void CheckIfEULAIsAcceptedAndApplySettings()
        {
            BusyIndicator.IsEnabled = true;
            NameValueCollection headers = new NameValueCollection();
            if (UIEngine.IsAppInstalled(this.ConfigView.config, "com_calnevan_surelock:isConfigured") && !UIEngine.GetBooleanValueFromKey(this.ConfigView.config, "com_calnevan_surelock:isConfigured"))
            {
                headers.Add(AppConsts.SureLock, "com.calnevan.surelock");
            }
            if (UIEngine.IsAppInstalled(this.ConfigView.config, "com_calnevan_surefox:isConfigured") && !UIEngine.GetBooleanValueFromKey(this.ConfigView.config, "com_calnevan_surefox:isConfigured"))
            {
                headers.Add(AppConsts.SureFox, "com.calnevan.surefox");
            }
            if (headers.Count > 0)
            {
                ShortDeviceInfo device = DeviceSelector.SelectedItem as ShortDeviceInfo;
                if (device != null)
                {
                    var url = device.DeviceInfo.PreferedHttpUrl + AppConsts.URL_GETEULASETTINGS;
                    // The HTTP call runs off the UI thread, and the reply is handled back on the
                    // Dispatcher. An empty reply closes the window and applies directly, while a
                    // reply that fails to deserialize shows the error message instead.
                    Thread tEulaSettings = new Thread(() =>
                    {
                        var responseXML = string.Empty;
                        Dxu.HttpUtil.Get(url, headers, false, out responseXML);
                        base.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            if (!string.IsNullOrWhiteSpace(responseXML))
                            {
                                var eulaSettings = SettingsManager.DeserializeEULA(responseXML);
                                if (eulaSettings != null)
                                {
                                    Close();
                                    EULAView newEULAView = new EULAView(ConfigView, eulaSettings.EULASetting);
                                    // The EULA view raises ApplySettings to continue the apply on
                                    // this window after it has been closed here.
                                    newEULAView.ApplySettings += EulaView_ApplySettings;
                                    newEULAView.ShowDialog();
                                }
                                else
                                {
                                    Close();
                                    DXMessageBox.Show(global::Dxu.Properties.Resources.applyingErrorMsg, "DXU", MessageBoxButton.OK, MessageBoxImage.Error);
                                    return;
                                }
                            }
                            else
                            {
                                Close();
                                Apply_Settings();
                                return;
                            }
                        }));

                    });
                    tEulaSettings.Start();
                }
            }
            else
            {
                Apply_Settings();
            }
        }

        private void EulaView_ApplySettings(object sender, EventArgs e)
        {
            Apply_Settings();
        }

        private void Apply_Click(object sender, RoutedEventArgs e)
        {
            // When both acceptance flags are already set in the settings, no request to the device
            // is needed.
            if (SettingsManager.CurrentSettings.SURELOCK_EULA_ACCEPTED && SettingsManager.CurrentSettings.SUREFOX_EULA_ACCEPTED)
            {
                Apply_Settings();
            }
            else
            {
                CheckIfEULAIsAcceptedAndApplySettings();
            }
        }

        private void Apply_Settings()
        {
            var device = DeviceSelector.SelectedItem as ShortDeviceInfo;

            if (device != null)

            {
                // The acceptance flags are stored in the config before the XML is regenerated, so
                // the values sent carry them.
                UIEngine.SetBooleanValueFromKey(ConfigView.config, "com_calnevan_surelock:isConfigured", SettingsManager.CurrentSettings.SURELOCK_EULA_ACCEPTED);
                UIEngine.SetBooleanValueFromKey(ConfigView.config, "com_calnevan_surefox:isConfigured", SettingsManager.CurrentSettings.SUREFOX_EULA_ACCEPTED);
                FullXml = UIEngine.getValuesXML(ConfigView, true);
                DeltaXml = UIEngine.getValuesXML(ConfigView, false);
                BusyIndicator.IsEnabled = true;

                // The first RAPI channel found handles the whole apply. It sends synchronously,
                // shows the success window with a null result, and returns without any HTTP send.
                foreach (var url in device.DeviceInfo.DeviceURLs)
                {
                    if (url.ChannelType == UrlType.RAPI)
                    {
                        if (IncludeUnmodified.IsChecked != null && IncludeUnmodified.IsChecked == true)
                            RapiHelper.SetDeviceValues(FullXml);
                        else
                            RapiHelper.SetDeviceValues(DeltaXml);

                        base.Dispatcher.BeginInvoke((Action)(() =>
                        {

                            BusyIndicator.IsEnabled = false;
                            var apply = new ApplySuccessWindow(null);
                            apply.Owner = WpfUtility.MainWindow;
                            apply.ShowDialog();
                            Close();
                        }));
                        return;
                    }

                }
                // Because && binds tighter than ||, this reads as (checked) || hidden. For
                // example, an offline device with the checkbox unchecked by a selection change
                // still gets FullXml.
                if (IncludeUnmodified.IsChecked != null && IncludeUnmodified.IsChecked == true || IncludeUnmodified.Visibility == Visibility.Hidden)

                {

                    ApplyConfiguration(FullXml, device.DeviceInfo.PreferedHttpUrl);

                }

                else

                {

                    ApplyConfiguration(DeltaXml, device.DeviceInfo.PreferedHttpUrl);

                }
            }
        }
        private void ApplyConfiguration(string configXML, string toIP)
        {
            // ParameterizedThreadStart takes a single object, so both strings travel in an object
            // array. IsBackground keeps this thread from holding the process open.
            new Thread(ApplyConfigurationThread) { IsBackground = true }.Start(new object[] { configXML, toIP });

        }
        private void ApplyConfigurationThread(object parameters)
        {
            // The "as" casts turn a non-string element into null, which ApplyConfigurationInThread
            // then rejects with its blank check.
            var param = parameters as object[];
            if (param != null)
            {
                ApplyConfigurationInThread(param[0] as string, param[1] as string);
            }

        }
        /// <summary>
        /// Called from a worker thread when a send returns an authentication status, with IsFailed
        /// telling the prompt that the stored credentials were rejected. The dialog opens on the UI
        /// thread. On OK, a new thread stores the credential and resends CurrentXml, and another
        /// authentication status calls this method again. On cancel, the busy state is cleared and
        /// the window closes.
        /// </summary>
        public void OnAuthenticationRequested(string ipAdd, bool IsFailed)
        {
            HttpStatusCode status = HttpStatusCode.OK;
            string result = null;
            try
            {
                base.Dispatcher.BeginInvoke((Action)(() =>

            {

                var passwordWin = new DevicePassword(ipAdd, IsFailed);

                passwordWin.Owner = this;

                if ((bool)passwordWin.ShowDialog())
                {

                    new Thread(() =>
                        {

                            // If CurrentXml is blank, result stays null, and the flow falls
                            // through to the timeout branch unless IsFailed is true.
                            if (!string.IsNullOrWhiteSpace(CurrentXml))
                            {
                                Dxu.HttpUtil.SetHostCredentials(ipAdd, passwordWin.Credential);
                                status = Dxu.Utility.HttpUtil.ApplyConfig(ipAdd, null, devInfo.version, CurrentXml, out result);
                                if (Dxu.HttpUtil.IsAuthenticationStatus(status))
                                {
                                    OnAuthenticationRequested(ipAdd, HttpUtil.IsAuthenticationFailure(status, Dxu.HttpUtil.GetHostCredentials(ipAdd)));
                                    return;
                                }
                            }

                            if (!string.IsNullOrWhiteSpace(result))
                            {

                                base.Dispatcher.BeginInvoke((Action)(() =>

                                {

                                    BusyIndicator.IsEnabled = false;

                                    // A non-empty reply refreshes the view from FullXml. When a
                                    // new view comes back, OnNewViewGenerated stores it and sets
                                    // DialogResult.
                                    UI_Engine.UI.Views updatedView = UI_Engine.UIEngine.updateValuesXML(ConfigView, FullXml, base.Dispatcher);
                                    if (updatedView != null)
                                    {
                                        OnNewViewGenerated(updatedView);
                                    }

                                }));

                            }

                            else if (string.IsNullOrWhiteSpace(result) && !IsFailed)

                            {

                                // An empty reply after a prompt that was not flagged as failed is
                                // reported as a timeout. The window closes, and the device info is
                                // asked to mark itself disconnected when on Wi-Fi.
                                base.Dispatcher.BeginInvoke((Action)(() =>
                                {
                                    BusyIndicator.IsEnabled = false;
                                    DXMessageBox.Show(global::Dxu.Properties.Resources.applyingErrorMsg, global::Dxu.Properties.Resources.operatonTimedOut);
                                    this.Close();
                                }));
                                if (devInfo != null)
                                {
                                    devInfo.MarkDisconnectedIfOnWifi();
                                }
                            }
                        }).Start();
                }
                else
                {
                    base.Dispatcher.BeginInvoke((Action)(() =>
                    {
                        this.BusyIndicator.IsEnabled = false;
                        this.Close();
                    }));
                }
            }));
            }
            catch(Exception e)
            {
                // This only catches exceptions raised while queuing the delegate. Exceptions
                // thrown inside it occur later on the UI thread, outside this try.
                log.Error(e);
            }
        }

        private void ApplyConfigurationInThread(string configXML, string toIP)

        {
            HttpStatusCode status = HttpStatusCode.OK;
            string result = string.Empty;
            if (!string.IsNullOrWhiteSpace(configXML) && !string.IsNullOrWhiteSpace(toIP))
            {
                // Stored before sending, because the authentication path resends this value rather
                // than receiving it as an argument.
                CurrentXml = configXML;
                status = Dxu.Utility.HttpUtil.ApplyConfig(toIP, null, devInfo.version, configXML, out result);
                if (Dxu.HttpUtil.IsAuthenticationStatus(status))
                {
                    // An authentication status opens the password prompt, and the retry made
                    // from there reports the outcome.
                    OnAuthenticationRequested(toIP, HttpUtil.IsAuthenticationFailure(status, Dxu.HttpUtil.GetHostCredentials(toIP)));
                    return;
                }

                // For schema V1, an empty reply ends the call here with no window shown.
                if (string.IsNullOrWhiteSpace(result) && devInfo.version == UI_Engine.schema.V1)

                {

                    return;

                }

                // The success window appears when the reply is non-empty, or for schema V2 even
                // when it is empty. For example, V2 with an empty reply shows ApplySuccessWindow
                // with an empty string, while any other schema with an empty reply shows nothing.
                if (!string.IsNullOrWhiteSpace(result) || (devInfo.version == UI_Engine.schema.V2 && string.IsNullOrWhiteSpace(result)))

                {
                    base.Dispatcher.BeginInvoke((Action)(() =>

                        {
                            this.BusyIndicator.IsEnabled = false;
                            var apply = new ApplySuccessWindow(result);

                            apply.Owner = WpfUtility.MainWindow;
                            apply.ShowDialog();
                            this.Close();
                        }));                            

                }

            }

        }

        /// <summary>
        /// Both the device info and this window take the regenerated view. Setting DialogResult
        /// also closes the window when it was opened with ShowDialog.
        /// </summary>
        private void OnNewViewGenerated(UI_Engine.UI.Views uiView)
        {
            devInfo.ConfigView = uiView;
            ConfigView = uiView;
            DialogResult = true;
        }

        #region Disable or Enable UI based on the BusyIndicator status.
        /// <summary>
        /// Disable or Enable UI based on the BusyIndicator status.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BusyIndicator_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The indicator's IsEnabled doubles as the busy flag: while it is true, the selector,
            // checkbox and Apply button are disabled, and each control is null-checked before use.
            if (BusyIndicator.IsEnabled)
            {
                this.BusyIndicator.DeferedVisibility = true;
                if (DeviceSelector != null)
                {
                    DeviceSelector.IsEnabled = false;
                }
                if (IncludeUnmodified != null)
                {
                    IncludeUnmodified.IsEnabled = false;
                }
                if (ApplyButton != null)
                {
                    ApplyButton.IsEnabled = false;
                }
            }
            else
            {
                this.BusyIndicator.DeferedVisibility = false;
                if (DeviceSelector != null)
                {
                    DeviceSelector.IsEnabled = true;
                }
                if (IncludeUnmodified != null)
                {
                    IncludeUnmodified.IsEnabled = true;
                }
                if (ApplyButton != null)
                {
                    ApplyButton.IsEnabled = true;
                }
            }
        }
        #endregion

        private void DeviceSelector_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Applying to the same device the view belongs to defaults to changed values only. Any
            // other serial number checks the box so that all values are sent.
            if ((DeviceSelector.SelectedItem as ShortDeviceInfo).DeviceInfo.SerialNumber.Equals(devInfo.SerialNumber))
            {
                IncludeUnmodified.IsChecked = false;
            }
            else
            {
                IncludeUnmodified.IsChecked = true;
            }
        }
    }
}
