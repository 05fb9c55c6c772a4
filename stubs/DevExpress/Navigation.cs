// Stand-in for DevExpress controls (LayoutControl, WindowsUI, WindowsUI.Navigation): plain WPF, not the real library.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using DevExpress.Xpf.Core.Native;
using DevExpress.Xpf.WindowsUI;
using DevExpress.Xpf.WindowsUI.Navigation;

[assembly: XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/layoutcontrol", "DevExpress.Xpf.LayoutControl")]
[assembly: XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/windowsui", "DevExpress.Xpf.WindowsUI")]
[assembly: XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/windowsui", "DevExpress.Xpf.WindowsUI.Navigation")]

namespace DevExpress.Xpf.LayoutControl
{
    /// <summary>
    /// A plain WrapPanel, unlike the DevExpress TileLayoutControl, which scrolls its tiles and lets
    /// the user drag them to new places.
    /// </summary>
    public class TileLayoutControl : WrapPanel
    {
    }

    /// <summary>
    /// Button showing its Header above its Content. A tile that carries Navigation.NavigateTo
    /// navigates the nearest NavigationFrame around it there when clicked, with its
    /// Navigation.NavigationParameter.
    /// </summary>
    public class Tile : Button
    {
        public static readonly DependencyProperty HeaderProperty =
            DependencyProperty.Register("Header", typeof(object), typeof(Tile));

        private const string TileTemplate =
            "<ControlTemplate xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' TargetType='Button'>"
            + "<Border Background='{TemplateBinding Background}' Padding='8'><DockPanel>"
            + "<ContentPresenter DockPanel.Dock='Top' Content='{Binding Header, RelativeSource={RelativeSource TemplatedParent}}' />"
            + "<ContentPresenter /></DockPanel></Border></ControlTemplate>";

        public Tile()
        {
            Template = (ControlTemplate)XamlReader.Parse(TileTemplate);
        }

        public object Header
        {
            get { return GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }

        protected override void OnClick()
        {
            base.OnClick();
            string view = Navigation.GetNavigateTo(this);
            NavigationFrame frame = LayoutHelper.FindParentObject<NavigationFrame>(this);
            if (!string.IsNullOrEmpty(view) && frame != null)
            {
                frame.Navigate(view, Navigation.GetNavigationParameter(this));
            }
        }
    }
}

namespace DevExpress.Xpf.WindowsUI
{
    /// <summary>
    /// Shows one view at a time, by the name of a UserControl type in the entry assembly, and
    /// keeps the views behind it (name and parameter) for GoBack, which makes a new instance.
    /// </summary>
    public class NavigationFrame : ContentControl
    {
        private readonly List<KeyValuePair<string, object>> _journal = new List<KeyValuePair<string, object>>();
        public bool CanGoBack
        {
            get { return _journal.Count > 1; }
        }

        public void Navigate(object source, object param)
        {
            string view = Convert.ToString(source);
            if (Show(view, param))
            {
                _journal.Add(new KeyValuePair<string, object>(view, param));
            }
        }

        public void GoBack()
        {
            if (CanGoBack)
            {
                KeyValuePair<string, object> previous = _journal[_journal.Count - 2];
                if (Show(previous.Key, previous.Value))
                {
                    _journal.RemoveAt(_journal.Count - 1);
                }
            }
        }

        /// <summary>
        /// NavigatingFrom (a Cancel there stops here), NavigatedFrom, the new content, NavigatedTo.
        /// </summary>
        private bool Show(string view, object param)
        {
            Type type = Assembly.GetEntryAssembly().GetTypes().FirstOrDefault(t => t.Name == view && typeof(UserControl).IsAssignableFrom(t));
            if (type == null)
            {
                throw new ArgumentException("No view named " + view, "source");
            }
            var old = Content as INavigationAware;
            if (old != null)
            {
                var navigating = new NavigatingEventArgs { Parameter = param };
                old.NavigatingFrom(navigating);
                if (navigating.Cancel)
                {
                    return false;
                }
                old.NavigatedFrom(new NavigationEventArgs { Parameter = param });
            }
            var content = (UserControl)Activator.CreateInstance(type);
            // The view takes the keyboard focus its Loaded asks for, so its own Backspace handler goes back.
            content.Focusable = true;
            Content = content;
            var aware = Content as INavigationAware;
            if (aware != null)
            {
                aware.NavigatedTo(new NavigationEventArgs { Parameter = param });
            }
            return true;
        }
    }
}

namespace DevExpress.Xpf.WindowsUI.Navigation
{
    public interface INavigationAware
    {
        void NavigatedTo(NavigationEventArgs e);

        void NavigatingFrom(NavigatingEventArgs e);

        void NavigatedFrom(NavigationEventArgs e);
    }

    public class NavigationEventArgs : EventArgs
    {
        public object Parameter { get; set; }
    }

    public class NavigatingEventArgs : CancelEventArgs
    {
        public object Parameter { get; set; }
    }

    public static class Navigation
    {
        public static readonly DependencyProperty NavigateToProperty =
            DependencyProperty.RegisterAttached("NavigateTo", typeof(string), typeof(Navigation));

        public static readonly DependencyProperty NavigationParameterProperty =
            DependencyProperty.RegisterAttached("NavigationParameter", typeof(object), typeof(Navigation));

        public static string GetNavigateTo(DependencyObject element)
        {
            return (string)element.GetValue(NavigateToProperty);
        }

        public static void SetNavigateTo(DependencyObject element, string value)
        {
            element.SetValue(NavigateToProperty, value);
        }

        public static object GetNavigationParameter(DependencyObject element)
        {
            return element.GetValue(NavigationParameterProperty);
        }

        public static void SetNavigationParameter(DependencyObject element, object value)
        {
            element.SetValue(NavigationParameterProperty, value);
        }
    }
}
