/*
 * Helpers around the application's MainWindow: back navigation in its frame, finding the MainView
 * that encloses an element, and listing the UI cultures for which resources exist.
 */
using System.Collections.Generic;

namespace Dxu.Utility
{
    using System.Globalization;
    using System.Linq;
    using System.Resources;
    using System.Windows;

    using Dxu;
    using Dxu.Properties;
    using DXU_SDK;
    using Dxu.View;

    /// <summary>
    /// A set of WPF helpers.
    /// </summary>
    internal static class WpfUtility
    {
        /// <summary>
        /// Gets the main window.
        /// </summary>
        /// <value>The main window.</value>
        public static MainWindow MainWindow
        {
            get
            {
                return Application.Current.MainWindow as MainWindow;
            }
        }
        
        /// <summary>
        /// Navigates to previous view.
        /// </summary>
        public static void NavigateBack()
        {
            // GoBack runs only when the frame's journal has an earlier entry, so on the first view
            // this does nothing.
            if (MainWindow.DxuNavigationFrame.CanGoBack)
            {
                MainWindow.DxuNavigationFrame.GoBack();
            }
        }

        /// <summary>
        /// Fetches the parent main view
        /// </summary>
        internal static MainView FindParentMainView(FrameworkElement element)
        {
            // failure case
            if (element == null)
            {
                return null;
            }

            if (element is MainView)
            {
                return element as MainView;
            }
            if (element.Parent is MainView)
            {
                return element.Parent as MainView;
            }

            // Walks up the logical Parent chain; a parent that is not a FrameworkElement becomes
            // null, which ends the search with null.
            return FindParentMainView(element.Parent as FrameworkElement);
        }

        private static System.Globalization.CultureInfo[] GetAvailableCultures()
        {
            ResourceManager rm = new ResourceManager(typeof(Properties.Resources));
            List<System.Globalization.CultureInfo> result = new List<System.Globalization.CultureInfo>();
            foreach (System.Globalization.CultureInfo culture in System.Globalization.CultureInfo.GetCultures(System.Globalization.CultureTypes.AllCultures))
            {
                try
                {
                    // With tryParents false, a set is returned only for a culture that has
                    // resources of its own, so cultures that would only fall back to the neutral
                    // resources are skipped.
                    if (rm.GetResourceSet(culture, true, false) != null)
                    {
                        // workaround for culture like "uk" with no Name and NativeName 
                        if (string.IsNullOrWhiteSpace(culture.Name) || string.IsNullOrWhiteSpace(culture.NativeName))
                        {
                            // The invariant culture, whose Name is empty, is one such case; en-US
                            // can then appear more than once in the list.
                            result.Add(CultureInfo.GetCultureInfo("en-US"));
                        }
                        else
                        {
                            result.Add(culture);
                        }
                    }
                }
                catch (CultureNotFoundException ex)
                {
                    // The culture is logged and skipped, and the scan goes on with the next one.
                    log.Error(culture + " is not available on the machine or is an invalid culture identifier.");
                    log.Error(ex);
                }
            }
            return result.ToArray();
        }

        private static CultureInfo[] _availableCultures;
        public static System.Globalization.CultureInfo[] AvailableCultures
        {
            get
            {
                // The scan over all system cultures is done once, on the first read, and the array
                // is reused after that.
                if (_availableCultures == null)
                {
                    _availableCultures = GetAvailableCultures();
                }
                return _availableCultures;
            }
        }
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(WpfUtility));
    }
}
