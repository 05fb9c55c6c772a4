/*
 * Shows a device configuration from a .dxu file and lets the user edit, undo, redo, reset, save or
 * replace it. On load, the host MainWindow's file path is unzipped with its cached password and
 * parsed into a DeviceInfo. The view is then built on a background thread and handed back to the
 * UI thread. OnViewReady places that view in the grid and reveals the toolbar. Most toolbar
 * handlers forward the shared ConfigView to UIEngine and do nothing while no view has loaded.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DevExpress.Xpf.Core;
using Dxu.Utility;
using log4net;
using UI_Engine.UI;
using UI_Engine;
using Dxu.Model;
using System.Threading;
using Microsoft.Win32;
using System.Windows.Threading;
using Dxu.Code;
using DevExpress.Xpf.Editors;
using System.Collections.Generic;

namespace Dxu.View
{
    /// <summary>
    /// Interaction logic for AvalancheDeviceConfigurationsView.xaml
    /// </summary>
    public partial class AvalancheDeviceConfigurationsView
    {

        /// <summary>
        /// Configuration view now in the grid, null until the first load succeeds; a clone replaces
        /// it.
        /// </summary>
        private Views ConfigView;
        public AvalancheDeviceConfigurationsView()
        {
            InitializeComponent();

            Loaded += AvalancheDeviceConfigurationsView_Loaded;
        }

        private void AvalancheDeviceConfigurationsView_Loaded(object sender, RoutedEventArgs e)
        {
            // Takes keyboard focus so key presses such as Backspace can reach this control's key
            // handler.
            Focus();

            // Outside a MainWindow, nothing is loaded.
            MainWindow window = Window.GetWindow(this) as MainWindow;

            if (window != null)
            {
                fileName = window.AvalancheFilePath;

                if (!string.IsNullOrWhiteSpace(fileName))
                {
                    GetConfigView(getDeviceInfoFromFile(fileName));
                }
            }
        }

        //Call back function which is called once configuration is loaded.
        private void OnViewReady(Views view)
        {
            // A null view shows the engine's error text and closes the whole host window, unless
            // a failed clone leaves the configuration already shown.
            if (view == null)
            {
                DXMessageBox.Show(UIEngine.ErrorMessage, "Cannot Load Configuration");
                Indicator.DeferedVisibility = false;
                if (ConfigView == null)
                    Window.GetWindow(this).Close();
                return;
            }
            // Only a view not yet attached to any parent is placed in the grid.
            if (view.Parent == null)
            {
                // A clone replaces the view shown so far.
                GridView.Children.Remove(ConfigView);
                ConfigView = view;
                
                // Row 1, spanning 11 columns, below the toolbar row.
                view.SetValue(Grid.RowProperty, 1);
                view.SetValue(Grid.ColumnProperty, 0);
                view.SetValue(Grid.ColumnSpanProperty, 11);

                GridView.Children.Add(view);
                // The toolbar stays hidden until a configuration is on screen.
                SaveButton.Visibility = ShowConfigChanges.Visibility = ShowComment.Visibility = UndoComboButton.Visibility = RedoComboButton.Visibility = ResetButton.Visibility = RedoButton.Visibility = UndoButton.Visibility = CloneButton.Visibility = VelraRaImage.Visibility = PageAdornerControl.Visibility = Visibility.Visible;
                Indicator.DeferedVisibility = false;

            }
        }

        private void Save_Config(object sender, RoutedEventArgs e)
        {
            if (ConfigView != null)
            {
                // The dialog receives the current view's full XML and offers the originally loaded
                // path as the file name.
                SaveFileDialog saveDialog = new SaveFileDialog(UIEngine.getCompleteXML(ConfigView)) { Owner = WpfUtility.MainWindow, FileName = { Text = fileName } };
                saveDialog.ShowDialog();
            }
        }

        private void Undo1_Click(object sender, RoutedEventArgs e)
        {
            if (ConfigView != null)
                UIEngine.Undo(ConfigView);
        }

        private void UndoCombo_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            // Index 0 undoes one step; index 1 passes -1 to UIEngine.Undo.
            if (UndoCombo.SelectedIndex == 0)
            {
                if (ConfigView != null)
                    UIEngine.Undo(ConfigView);
            }
            else if (UndoCombo.SelectedIndex == 1)
            {
                if (ConfigView != null)
                    UIEngine.Undo(ConfigView, -1);
            }
            // Clearing the selection after this event finishes lets the same entry be picked
            // again. The resulting change event has index -1, which matches neither branch.
            this.Dispatcher.BeginInvoke((Action)(() => UndoCombo.SelectedIndex = -1));
        }

        private void Redo1_Click(object sender, RoutedEventArgs e)
        {
            if (ConfigView != null)
                UIEngine.Redo(ConfigView);
        }

        private void RedoCombo_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            // Same scheme as the undo combo: index 0 redoes one step, index 1 passes -1.
            if (RedoCombo.SelectedIndex == 0)
            {
                if (ConfigView != null)
                    UIEngine.Redo(ConfigView);
            }
            else if (RedoCombo.SelectedIndex == 1)
            {
                if (ConfigView != null)
                    UIEngine.Redo(ConfigView, -1);
            }
            this.Dispatcher.BeginInvoke((Action)(() => RedoCombo.SelectedIndex = -1));
        }

        private void Show_Config_Changes(object sender, RoutedEventArgs e)
        {
            if (ConfigView != null)
            {
                ShowConfigChanges showConfigChanges = new ShowConfigChanges(ConfigView);
                showConfigChanges.Owner = WpfUtility.MainWindow;
                showConfigChanges.ShowDialog();
                return;
            }
        }

        private void ShowComment_Click(object sender, RoutedEventArgs e)
        {
            if (ConfigView != null)
            {
              CommentWindow commentWindow = new CommentWindow(ConfigView);
              commentWindow.Owner = WpfUtility.MainWindow;
              commentWindow.ShowDialog();
            }
        }

        private void Reset_Click(object sender, RoutedEventArgs e)
        {

             UIEngine.resetToDefaults(ConfigView);

        }

        private void UserControl_KeyDown(object sender, KeyEventArgs e)
        {
            // Backspace leaves this page through the app's navigation.
            if (e.Key == Key.Back)
                WpfUtility.NavigateBack();
            
        }

        private void CloneButton_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog()
            {
                FileName = "Configuration",
                DefaultExt = ".dxu",
                Filter = "Configuration Files (*.dxu)|*.dxu"
            };
            // The busy indicator turns on before the dialog opens. On cancel it is turned off
            // here; otherwise OnViewReady turns it off.
            Indicator.DeferedVisibility = true;
            Nullable<bool> result = dialog.ShowDialog();
            if (result == true)
            {
                // Open document 
                GetConfigView(getDeviceInfoFromFile(dialog.FileName));

           }
            else
            {
                Indicator.DeferedVisibility = false;
            }

        }

        /// <summary>
        /// Path taken from MainWindow on load. Cloning does not change it, so saving still offers
        /// the original path.
        /// </summary>
        String fileName;
        private void GetConfigView(DeviceInfo deviceInfo)
        {
            if (deviceInfo != null)
            {
                // WPF objects need an STA thread, so the view is built on a new STA thread. The UI
                // dispatcher is passed along to it. A null deviceInfo starts nothing.
                Thread thread = new Thread(() =>
                {
                    Views viewOut;
                    deviceInfo.GetConfigView(Dispatcher, false, out viewOut);
                    // The result, null when the configuration could not be loaded, is handed to
                    // the UI thread.
                    Dispatcher.BeginInvoke((Action)(() =>
                    {
                        OnViewReady(viewOut);
                    }));

                })
                {
                    ApartmentState = ApartmentState.STA
                };
                thread.Start();
            }
        }

        private DeviceInfo getDeviceInfoFromFile(String fileName)
        {
            if (!string.IsNullOrWhiteSpace(fileName))
            {
                // The file is unzipped with the password cached for that path, and the text is
                // parsed into a DeviceInfo.
                String content = Dxu.Utility.StringUtil.getZipContents(fileName, SettingsManager.GetCachedPassword(fileName));
                return DeviceInfo.loadFromFile(content);
            }
            return null;
        }
    }
}
