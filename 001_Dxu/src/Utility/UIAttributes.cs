using System.Windows;
using DevExpress.Xpf.LayoutControl; 

namespace Dxu.Utility
{
    internal static class UIAttributes
    {
        /// <summary>
        /// WPF font size in device-independent units (1/96 inch).
        /// </summary>
        public const double PageHeaderFontSize = 50.0;

        /// <summary>
        /// Device configuration view related attributes
        /// </summary>
        public static readonly Thickness DeviceConfigViewPadding = new Thickness(5.0);
    }
}
