/*
 * Popup listing the configuration changes recorded for a view. When its grid loads it asks
 * UIEngine for the change traces, then either fills and shows the grid or shows the no-changes
 * message.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Dxu.ExtendedView;
using UI_Engine.UI;
using UI_Engine;

namespace Dxu.View
{
    /// <summary>
    /// Interaction logic for ShowConfigChanges.xaml
    /// </summary>
    public partial class ShowConfigChanges : DxuPopup
    {
        private readonly Views ConfigView;
        public ShowConfigChanges(Views ConfigView)
        {
            InitializeComponent();
            this.ConfigView = ConfigView;
        }

        private void DataGrid_Loaded(Object sender, RoutedEventArgs e)
        {
            // Queried when the grid loads, so the list reflects changes made before the popup was
            // shown.
            ConfigChangeTrace[] list = UIEngine.getConfigChangeList(this.ConfigView);
            if (list.Length > 0)
            {
                var grid = sender as DataGrid;

                //show grid
                this.ConfigScrollView.Visibility = ChangeGrid.Visibility = System.Windows.Visibility.Visible;

            
                grid.ItemsSource = list;
                // The headers are set from a queued call so they apply after the grid has
                // generated columns for the new ItemsSource; this relies on there being at least
                // three columns.
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    //Dont know why it gets reset, so set it here manually
                    grid.Columns[1].Header = "Old Value";
                    grid.Columns[2].Header = "New Value";
                }));
            }
            else
            {
                this.NoChangeMsg.Visibility = System.Windows.Visibility.Visible;
            }
        }
    }
}
