/*
 * Detail page that takes keyboard focus once loaded and navigates back when Backspace is pressed.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace Dxu.View
{
    /// <summary>
    /// Interaction logic for ItemDetailPage.xaml
    /// </summary>
    public partial class ItemDetailPage : UserControl
    {
        public ItemDetailPage()
        {
            this.InitializeComponent();
            // Focusing on load lets Backspace reach PreviewKeyDown without a click first.
            Loaded += ItemDetailPage_Loaded;
        }
        private void ItemDetailPage_Loaded(object sender, RoutedEventArgs e)
        {
            Focus();
        }

        

        private void UserControl_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // The preview event fires before child controls handle the key, so Backspace anywhere
            // on the page goes back.
            if (e.Key == Key.Back)
            {
                Utility.WpfUtility.NavigateBack();
            }
        }
    }
}
