/*
 * Dialog showing a warning message with a checkbox; its button ends the dialog, reporting the
 * checkbox state as DialogResult.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Core;

namespace Dxu.View
{
    /// <summary>
    /// Interaction logic for WarningCheck.xaml
    /// </summary>
    public partial class WarningCheck : DXWindow
    {
        public WarningCheck(String message)
        {
            InitializeComponent();
            Message.Text = message;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = CheckShow.IsChecked;
            
        }
    }
}
