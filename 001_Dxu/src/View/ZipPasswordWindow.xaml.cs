/*
 * Popup that asks for a zip password; OK and Cancel close it with DialogResult true or false, so
 * the caller can tell them apart.
 */
using Dxu.ExtendedView;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Dxu.View
{
    public partial class ZipPasswordWindow : DxuPopup
    {
        public ZipPasswordWindow()
        {
            InitializeComponent();
            Loaded += ZipPasswordWindow_Loaded;
        }

        private void ZipPasswordWindow_Loaded(Object sender, RoutedEventArgs e)
        {
            // Focusing once loaded lets the user type the password without clicking first.
            PasswordText.Focus();
        }

        private void Cancel_Button_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        private void Ok_Button_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            this.Close();
        }
    }
}
