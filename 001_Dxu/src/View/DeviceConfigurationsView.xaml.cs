/*
 * Loads a device's configuration view on a background thread and hosts it in a grid. It then
 * offers undo/redo, apply, save, reset, refresh, comment and change-list actions on that view.
 * NavigatedTo takes a DeviceInfo, subscribes to its property changes and starts an STA thread that
 * calls GetConfigView. The outcome is passed back through the Dispatcher to OnViewReady or
 * OnHttpError. ConfigView is the shared state: OnViewReady sets it, and the command handlers act
 * on it. Leaving the page or closing the main window asks the user to save unsaved changes, and
 * the user can cancel the navigation or the close.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.ComponentModel;
using System.Net;
using System.Windows.Media.Imaging;
using System.Threading;


using DevExpress.Xpf.WindowsUI.Navigation;
using DevExpress.Xpf.Core;

using UI_Engine;
using UI_Engine.UI;
using Dxu;
using Dxu.Model;
using Dxu.Code;
using DXU_SDK;
using Dxu.Utility;

namespace Dxu.View
{
    public partial class DeviceConfigurationsView : UserControl, INavigationAware, ICloseAware
    {
        /// <summary>
        /// Set in NavigatedTo from the navigation parameter and read by the worker threads, the
        /// save and apply handlers and the status display; it stays null until a DeviceInfo
        /// arrives.
        /// </summary>
        private DeviceInfo deviceInfo;
        /// <summary>
        /// The view currently placed in GridView; it is assigned only inside OnViewReady, so it is
        /// null until a first view has been shown.
        /// </summary>
        private Views ConfigView = null;

        public DeviceConfigurationsView()
        {
            this.InitializeComponent();

            // Taking focus once loaded lets key presses, such as the Backspace handled in
            // UserControl_KeyDown, reach this control.
            this.Loaded += DeviceConfigurationsView_Loaded;
           
        }

        void DeviceConfigurationsView_Loaded(object sender, RoutedEventArgs e)
        {
            Focus();
        }


        public void NavigatedTo(NavigationEventArgs e)
        {
          
            // Only a DeviceInfo parameter starts loading; any other parameter leaves the page
            // without a view.
            if (e != null && e.Parameter != null && e.Parameter is DeviceInfo)
            {
                deviceInfo = e.Parameter as DeviceInfo;

                if (deviceInfo != null)
                    deviceInfo.PropertyChanged += deviceInfo_PropertyChanged;

                // GetConfigView runs off the UI thread so the page stays responsive; the thread is
                // marked STA before Start, the apartment WPF objects require.
                Thread thread = new Thread(() =>
                {
                    Views views;
                    // Passes false here; Refresh_Click makes the same call with true.
                    HttpStatusCode status = deviceInfo.GetConfigView(Dispatcher, false, out views);

                    // OnViewReady and OnHttpError touch controls, so both are queued onto the UI
                    // thread.
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        if (views != null)
                            OnViewReady(views);

                        // Only an OTHER_FAIL status reports an error, and it is checked
                        // independently of views, so a view can be shown and an error reported
                        // from the same call.
                        if (CommManager.ResponseType(status) == HttpStatusType.OTHER_FAIL)
                            OnHttpError(string.Format("Error: {0}", status.ToString()), deviceInfo.IPv4Add, status);
                    }));

                }) { ApartmentState = ApartmentState.STA };
                thread.Start();
            }
        }

        /// <summary>
        /// PropertyChanged may be raised on any thread, so the update is posted to the Dispatcher;
        /// only IsConnected is handled, switching the icon and text and enabling or disabling
        /// Refresh and Apply together.
        /// </summary>
        void deviceInfo_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (e.PropertyName.Equals("IsConnected"))
                    {
                        if ((sender as DeviceInfo).IsConnected)
                        {
                            DeviceStatusImage.Source = new BitmapImage(new Uri(@"pack://application:,,,/Images/connected.png", UriKind.Absolute));
                            DeviceStatusText.Text = Dxu.Properties.Resources.Connected;                            
                            RefreshButton.IsEnabled = ApplyButton.IsEnabled = true;                            
                        }
                        else
                        {
                            DeviceStatusImage.Source = new BitmapImage(new Uri(@"pack://application:,,,/Images/disconnected.png", UriKind.Absolute));
                            DeviceStatusText.Text = Dxu.Properties.Resources.Disconnected;
                            RefreshButton.IsEnabled = ApplyButton.IsEnabled = false;
                        }
                    }
                }));
        }

        private void OnHttpError(string errorMessage, string URL, HttpStatusCode ResponseCode) 
        {
            string extendedMessage;

            // The help text depends on the address: one containing either known local USB or ADB
            // address gets the USB message, and any other address gets the Wi-Fi message.
            if (URL.Contains(AppConsts.ADB_IP_ADDRESS) || URL.Contains( AppConsts.USB_IP_ADDRESS) )
                extendedMessage = Dxu.Properties.Resources.usbErrMsg;
            else
                extendedMessage = Dxu.Properties.Resources.wifiErrMsg;

            // Posted with BeginInvoke while already on the UI thread, so MarkDisconnectedIfOnWifi
            // below runs before the message box appears and before navigating back.
            Dispatcher.BeginInvoke(new Action(() =>
            {                
                DXMessageBox.Show(Dxu.Properties.Resources.errCommDevice + "\n" + extendedMessage, errorMessage);
                WpfUtility.NavigateBack();

            }));

            deviceInfo.MarkDisconnectedIfOnWifi();
        }

        private void OnViewReady(Views view)
        {
            // A null view is acted on only while the busy indicator is visible: the user sees the
            // engine's error and is sent back; otherwise a null view is ignored.
            if (view == null)
            {
                if (BusyIndicator.DeferedVisibility == true)
                {
                    DXMessageBox.Show(UIEngine.ErrorMessage, "Cannot Load Configuration");
                    WpfUtility.NavigateBack();

                    BusyIndicator.DeferedVisibility = false;

                    return;
                }
            }
            else
            {
                // A WPF element can have only one logical parent, so a view already parented
                // elsewhere is skipped instead of being added to the grid again.
                if (view.Parent == null)
                {
                    ConfigView = view;
                    // Row 1 with a span of 11 columns starting at column 0 places the view in the
                    // grid's content area.
                    view.SetValue(Grid.RowProperty, 1);
                    view.SetValue(Grid.ColumnProperty, 0);
                    view.SetValue(Grid.ColumnSpanProperty, 11);

                    GridView.Children.Add(view);
                    BusyIndicator.DeferedVisibility = false;

                    // Refresh is enabled only when the device has a preferred HTTP URL.
                    RefreshButton.IsEnabled = deviceInfo.PreferedHttpUrl == null ? false : true;
                    
                    RefreshButton.Visibility = ApplyButton.Visibility = SaveAsButton.Visibility = SaveButton.Visibility =
                        ShowConfigChanges.Visibility = UndoComboButton.Visibility = RedoComboButton.Visibility =
                        ResetButton.Visibility = ShowComment.Visibility = DeviceStatusPanel.Visibility = RedoButton.Visibility=
                        UndoButton.Visibility = Visibility.Visible;

                    deviceDetail.Text = deviceInfo.Model + "\n" + deviceInfo.SerialNumber;

                    // Status has three cases: connected, loaded from a file (which also shows the
                    // file path under model and serial number), or disconnected.
                    if (deviceInfo.IsConnected)
                    {
                        DeviceStatusImage.Visibility = Visibility.Visible;
                        DeviceStatusImage.Source = new BitmapImage(new Uri("pack://application:,,,/Images/connected.png", UriKind.Absolute));
                        DeviceStatusText.Text = "Connected";
                    }
                    else if (DxuHelper.Type == ConnectionTypes.File)
                    {
                        DeviceStatusImage.Visibility = Visibility.Hidden;
                        DeviceStatusText.Text = "Config From File";
                        deviceDetail.Text = deviceDetail.Text + "\n" + deviceInfo.FilePath;
                    }
                    else
                    {
                        DeviceStatusImage.Visibility = Visibility.Visible;
                        DeviceStatusImage.Source = new BitmapImage(new Uri("pack://application:,,,/Images/disconnected.png", UriKind.Absolute));
                        DeviceStatusText.Text = "Disconnected";
                    }

                    // The modal Wi-Fi warning appears only when the setting is on and the device
                    // is connected; a true dialog result turns the setting off and persists it
                    // through Serialize.
                    if (SettingsManager.CurrentSettings.SHOW_WIFI_WARNING && deviceInfo.IsConnected)
                    {
                        Window warning = new WarningCheck(Dxu.Properties.Resources.WifiSecurityMsg) { Owner = Application.Current.MainWindow };
                        bool? doNotShowAgain = warning.ShowDialog();

                        if(doNotShowAgain != null && doNotShowAgain.HasValue && doNotShowAgain == true)
                        {
                            SettingsManager.CurrentSettings.SHOW_WIFI_WARNING = false;
                            SettingsManager.Serialize(SettingsManager.CurrentSettings);
                        }
                    }
                }
            }
        }

        public void NavigatedFrom(NavigationEventArgs e)
        {
            // Clearing the grid frees the view from this parent, and unsubscribing stops the
            // DeviceInfo from keeping this page alive through its event handler.
            GridView.Children.Clear();
            if (deviceInfo != null)
                deviceInfo.PropertyChanged -= deviceInfo_PropertyChanged;
        }
                
        private void Apply_Config(object sender, RoutedEventArgs e)
        {
            // The apply window may hand back a different view; on a true result the old one is
            // removed from the grid first, and OnViewReady then adds the new one and makes it
            // ConfigView.
            if (ConfigView != null && deviceInfo != null)
            {                            
                ApplyConfigWindow applyWindow = new ApplyConfigWindow(ConfigView, deviceInfo);
                applyWindow.Owner = WpfUtility.MainWindow;
                bool? success = applyWindow.ShowDialog();

                if (success == true && ConfigView != applyWindow.ConfigView)
                {
                    GridView.Children.Remove(ConfigView);
                    OnViewReady(applyWindow.ConfigView);
                }
            }
        }

        private void Save_As_Config(object sender, RoutedEventArgs e)
        {
            if(ConfigView != null)
            {
                // The full XML comes from UIEngine; a successful save marks the changes saved, so
                // leaving the page no longer prompts.
                Window saveDialog = new SaveFileDialog(UIEngine.getCompleteXML(ConfigView)){Owner = WpfUtility.MainWindow};
                bool? success = saveDialog.ShowDialog();

                if (success == true && ConfigView != null)
                    UIEngine.SetChangesSaved(ConfigView);                    
            }           
        }


        private void Save_Config(object sender, RoutedEventArgs e)
        {
            if (ConfigView != null)
            {
                // With no stored file path this works like Save As; otherwise it writes straight
                // to that path with the stored password and marks the changes saved without a
                // dialog.
                if (string.IsNullOrWhiteSpace(deviceInfo.FilePath))
                {
                    Window saveDialog = new SaveFileDialog(UIEngine.getCompleteXML(ConfigView)) { Owner = WpfUtility.MainWindow };
                    bool? success = saveDialog.ShowDialog();

                    if (success == true && ConfigView != null)
                        UIEngine.SetChangesSaved(ConfigView);
                }
                else
                {
                    SaveFileDialog.SaveFile(deviceInfo.FilePath, UIEngine.getCompleteXML(ConfigView), deviceInfo.FilePassword);
                    UIEngine.SetChangesSaved(ConfigView);
                }
            }           
        }

        #region NAVIGATION
        public void NavigatingFrom(NavigatingEventArgs e)
        {
            OnNavingatingAway(e);
        }

        /// <summary>
        /// Takes plain EventArgs so both page navigation and main-window closing can use it. Yes
        /// opens a save dialog, and if that dialog does not succeed the method calls itself to ask
        /// again. No or OK lets the navigation go on without saving. Any other answer, such as
        /// Cancel, cancels the navigation.
        /// </summary>
        private void OnNavingatingAway(EventArgs e)
        {
            if (UIEngine.HasChanges(ConfigView))
            {
                MessageBoxResult result = DXMessageBox.Show(Dxu.Properties.Resources.configurationModified, Dxu.Properties.Resources.warning, MessageBoxButton.YesNoCancel);
               
                switch(result)
                {
                    case MessageBoxResult.Yes:
                            string configXml = UIEngine.getCompleteXML(ConfigView);

                            string savedFilePath = null;

                            Window saveDialog = new SaveFileDialog(configXml) { Owner = WpfUtility.MainWindow };
                            bool? success = saveDialog.ShowDialog();

                            if (success == true && ConfigView != null)
                            {
                                // The path shown to the user is read from the LAST_FILE_SAVED
                                // setting after the dialog succeeds.
                                savedFilePath = SettingsManager.CurrentSettings.LAST_FILE_SAVED;
                                DXMessageBox.Show(Dxu.Properties.Resources.savedConfigurationFile + " " + savedFilePath, Dxu.Properties.Resources.Saved);
                                UIEngine.SetChangesSaved(ConfigView);
                            }
                            else
                                OnNavingatingAway(e);
                        break;

                    case MessageBoxResult.OK:
                    case MessageBoxResult.No:
                        break;

                    default:
                        // The two argument types are checked separately because their Cancel
                        // properties belong to different classes.
                        if (e is NavigatingEventArgs)
                            (e as NavigatingEventArgs).Cancel = true;

                        else if (e is CancelEventArgs)
                            (e as CancelEventArgs).Cancel = true;

                        break;
                }
            }            
        }

        #endregion

        #region ConfigViewCommands

        private void Undo1_Click(object sender, RoutedEventArgs e)
        {
            // Undoes a single step.
            if (ConfigView != null)
                UIEngine.Undo(ConfigView, 1);
        }

        private void UndoCombo_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {
            // Entry 0 undoes one step and entry 1 passes -1 to UIEngine.Undo.
            if(UndoCombo.SelectedIndex == 0)
            {
                if(ConfigView != null)
                    UIEngine.Undo(ConfigView, 1);
            }
            else if(UndoCombo.SelectedIndex == 1)
            {
                if (ConfigView != null)
                    UIEngine.Undo(ConfigView, -1);
            }

            // The selection goes back to -1 after the current change finishes, so the same entry
            // can be chosen again; the -1 that this causes matches neither branch and does
            // nothing.
            Dispatcher.BeginInvoke(new Action(() => { UndoCombo.SelectedIndex = -1; }));
        }

        private void Redo1_Click(object sender, RoutedEventArgs e)
        {
            // Redoes a single step.
            if (ConfigView != null)
                UIEngine.Redo(ConfigView, 1);
        }

        private void RedoCombo_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {
            // Mirrors the undo combo: entry 0 redoes one step and entry 1 passes -1 to
            // UIEngine.Redo.
            if (RedoCombo.SelectedIndex == 0)
            {
                if (ConfigView != null)
                    UIEngine.Redo(ConfigView, 1);
            }
            else if (RedoCombo.SelectedIndex == 1)
            {
                if (ConfigView != null)
                    UIEngine.Redo(ConfigView, -1);
            }

            // Resets the selection as in UndoCombo_EditValueChanged.
            Dispatcher.BeginInvoke(new Action(() => { RedoCombo.SelectedIndex = -1; }));
        }

        private void Show_Config_Changes(object sender, RoutedEventArgs e)
        {
            // Opens a modal window listing the changes made to the current view.
            if (ConfigView != null)
            {
                Window changesWindow = new ShowConfigChanges(ConfigView) { Owner = WpfUtility.MainWindow };                
                changesWindow.ShowDialog();           
            }
        }

        private void ShowComment_Click(object sender, RoutedEventArgs e)
        {
            if (ConfigView != null)
            {
                // Opens a modal comment window for the current view.
                Window commentWindow = new CommentWindow(ConfigView) { Owner = WpfUtility.MainWindow };
                commentWindow.ShowDialog();
            }
        }

        private void Reset_Click(object sender, RoutedEventArgs e)
        {            
            // Only a Yes answer resets the view to its defaults.
            if (DXMessageBox.Show(Dxu.Properties.Resources.ResetConfirmation, "DXU", MessageBoxButton.YesNo, MessageBoxImage.Question)  == MessageBoxResult.Yes)            
                UIEngine.resetToDefaults(ConfigView);            
        }

        private void Refresh_Click(object sender, RoutedEventArgs e)
        {
            // The old view is taken out and the busy indicator shown, which lets OnViewReady
            // report a null result as an error.
            GridView.Children.Remove(ConfigView);

            BusyIndicator.DeferedVisibility = true;

            RefreshButton.Visibility = ApplyButton.Visibility = SaveButton.Visibility = SaveAsButton.Visibility = 
                            ShowConfigChanges.Visibility = UndoComboButton.Visibility = RedoComboButton.Visibility = 
                            ResetButton.Visibility = Visibility.Visible;

            Thread thread = new Thread(() =>
            {
                Views views;
                // Same background fetch and result handling as NavigatedTo, but passing true.
                HttpStatusCode status = deviceInfo.GetConfigView(Dispatcher, true, out views);

                Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (views != null)
                        OnViewReady(views);
                    if(CommManager.ResponseType(status) == HttpStatusType.OTHER_FAIL)
                        OnHttpError(string.Format("Error {0}", status.ToString()), deviceInfo.IPv4Add, status);
                }));
                     
            }) { ApartmentState = ApartmentState.STA };
            thread.Start();
        }

        #endregion

        void UserControl_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Backspace navigates back.
            if (e.Key == Key.Back)
                WpfUtility.NavigateBack();
        }

        /// <summary>
        /// Passes the window's CancelEventArgs, so a Cancel answer in the save prompt keeps the
        /// window open.
        /// </summary>
        public void MainWindow_Closing(object sender, CancelEventArgs e)
        {
            OnNavingatingAway(e);
        }
    }
}
