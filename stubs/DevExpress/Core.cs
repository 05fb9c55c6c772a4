// Stand-in for DevExpress controls (Core, Core.Native, Utils.Localization): plain WPF, not the real library.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Media3D;

[assembly: XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/core", "DevExpress.Xpf.Core")]

namespace DevExpress.Utils.Localization
{
    public abstract class XtraLocalizer<T>
    {
        public static XtraLocalizer<T> Active { get; set; }

        public virtual string GetLocalizedString(T id)
        {
            // Gives the id's name here, so Ok reads "Ok", while DevExpress returns its own
            // built-in text for the id.
            return id.ToString();
        }
    }
}

namespace DevExpress.Xpf.Core
{
    using DevExpress.Utils.Localization;

    /// <summary>
    /// Hands on to MessageBox.Show, on the calling thread, with the same arguments and result.
    /// </summary>
    public static class DXMessageBox
    {
        public static MessageBoxResult Show(string messageBoxText)
        {
            return MessageBox.Show(messageBoxText);
        }

        public static MessageBoxResult Show(string messageBoxText, string caption)
        {
            return MessageBox.Show(messageBoxText, caption);
        }

        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button)
        {
            return MessageBox.Show(messageBoxText, caption, button);
        }

        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon)
        {
            return MessageBox.Show(messageBoxText, caption, button, icon);
        }
    }

    public enum DXMessageBoxStringId
    {
        Ok,
        Cancel,
        Yes,
        No
    }

    public class DXMessageBoxLocalizer : XtraLocalizer<DXMessageBoxStringId>
    {
    }

    /// <summary>
    /// Keeps the theme names it is given; they change nothing on screen.
    /// </summary>
    public static class ThemeManager
    {
        public static readonly DependencyProperty ThemeNameProperty =
            DependencyProperty.RegisterAttached("ThemeName", typeof(string), typeof(ThemeManager));

        public static string ApplicationThemeName { get; set; }
    }

    public class Theme
    {
        public static readonly Theme LightGray = new Theme("LightGray");

        private Theme(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }

    /// <summary>
    /// Busy indicator: shown while DeferedVisibility is true, collapsed otherwise.
    /// </summary>
    public class WaitIndicator : ContentControl
    {
        public static readonly DependencyProperty DeferedVisibilityProperty =
            DependencyProperty.Register("DeferedVisibility", typeof(bool), typeof(WaitIndicator),
                new PropertyMetadata(false, (d, e) => ((WaitIndicator)d).Visibility = (bool)e.NewValue ? Visibility.Visible : Visibility.Collapsed));

        public WaitIndicator()
        {
            Visibility = Visibility.Collapsed;
            Content = new ProgressBar { IsIndeterminate = true, Width = 100, Height = 10 };
        }

        public bool DeferedVisibility
        {
            get { return (bool)GetValue(DeferedVisibilityProperty); }
            set { SetValue(DeferedVisibilityProperty, value); }
        }
    }

    public class DXWindow : Window
    {
    }

    public class DXTabControl : TabControl
    {
    }

    public class DXTabItem : TabItem
    {
    }
}

namespace DevExpress.Xpf.Core.Native
{
    public static class LayoutHelper
    {
        /// <summary>
        /// The nearest parent of type T, through visual parents, else logical ones; null when there is none.
        /// </summary>
        public static T FindParentObject<T>(DependencyObject element) where T : class
        {
            for (DependencyObject parent = GetParent(element); parent != null; parent = GetParent(parent))
            {
                T found = parent as T;
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        private static DependencyObject GetParent(DependencyObject element)
        {
            DependencyObject parent = element is Visual || element is Visual3D ? VisualTreeHelper.GetParent(element) : null;
            return parent ?? LogicalTreeHelper.GetParent(element);
        }
    }
}
