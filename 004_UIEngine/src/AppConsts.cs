/*
 * Shared layout, formatting and color constants for the editor: margins and paddings per element
 * kind, date and time format strings, minimum and maximum widths for spin and text editors, a
 * byte-size limit, and the brushes that mark values as modified or unmodified.
 */
using System.Windows.Media;

namespace UI_Engine
{
    internal class AppConsts
    {
        // Window/editor dimension
        public const int GRID_WIDTH = 700;

        // Margins
        public const int GROUP_MARGIN = 3;
        public const int INDIVIDUAL_MARGIN = 5;
        public const int COMBO_INDIVIDUAL_MARGIN = 0;
        public const int ROOT_MARGIN = 0;

        // Paddings
        public const int GROUP_PADDING = 3;
        public const int INDIVIDUAL_PADDING = 0;
        public const int COMBO_INDIVIDUAL_PADDING = 3;
        public const int ROOT_PADDING = 5;

        // Date/Time format string
        public const string DEFAULT_DATE_FORMAT = "yyyy-MM-dd";
        /// <summary>
        /// hh is the 12-hour clock, so tt supplies the AM/PM designator.
        /// </summary>
        public const string DEFAULT_TIME_FORMAT = "hh:mm:ss tt";
        public const string DEFAULT_DATETIME_FORMAT = "yyyy-MM-dd hh:mm:ss tt";

        // Spin Edit Widths
        public const int SPIN_MIN_WIDTH = 128;

        public const int SPIN_MAX_WIDTH = 256;

        // Edit widths
        public const int EDIT_MIN_WIDTH = 256;

        public const int EDIT_MAX_WIDTH = 512;

        /// <summary>
        /// 64 × 1024 × 1024 = 67,108,864 bytes.
        /// </summary>
        public const int MAX_FILE_SIZE_IN_BYTES = 64 * 1024 * 1024;
        public static readonly SolidColorBrush MODIFIED_COLOR_CONST = Brushes.Red;
        public static SolidColorBrush MODIFIED_COLOR { get { return MODIFIED_COLOR_CONST; } }
        /// <summary>
        /// Not readonly, so this brush can be reassigned; UNMODIFIED_COLOR reads it on every
        /// access, while MODIFIED_COLOR always returns the same brush.
        /// </summary>
        public static SolidColorBrush THEME_UNMODIFIED_COLOR = Brushes.Black;

        public static SolidColorBrush UNMODIFIED_COLOR { get { return THEME_UNMODIFIED_COLOR; } }
    }
}
