using System.Windows.Media;
namespace Dxu.Utility {

    /// <summary>
    /// The class contains the application wide applicable properties
    /// </summary>
    static class AppConsts {
        /// <summary>
        /// USB IP address
        /// </summary>
        internal const string USB_IP_ADDRESS = "192.168.42.129";

        /// <summary>
        /// ADB IP address
        /// </summary>
        internal const string ADB_IP_ADDRESS = "127.0.0.1";

        /// <summary>
        /// The directory of the manifests
        /// </summary>
        internal const string MANIFEST_DIRECTORY = @"Velrara\DXUManifests";

        /// <summary>
        /// Url to fetch all settings on the device
        /// </summary>
        private const string URL_SETTINGS_FULL = "/getSettings?locale={0}&valuesonly=false";

        /// <summary>
        /// Url to fetch device image
        /// </summary>
        internal const string URL_DEVICE_IMAGE = "/getDeviceImage";

        /// <summary>
        /// Url to eula settings on the device
        /// </summary>
        private const string URL_EULA_SETTINGS = "/geteulasettings?locale={0}";

       /// <summary>
        /// Request the device to return full settings
        /// </summary>
        /// <returns>Returns full settings url</returns>
        public static string URL_GETSETTINGS_FULL
        {
            // Read afresh on each access, so a locale change is reflected in the next request.
            get
            {
                // Dashes in the locale name become underscores, so "en-US" is sent as "en_US".
                return string.Format(URL_SETTINGS_FULL, Dxu.Code.SettingsManager.CurrentSettings.LOCALE_NAME.Replace('-', '_'));
            }
        }

        /// <summary>
        /// Request the device to return eula settings
        /// </summary>
        /// <returns>Returns eula settings url</returns>
        public static string URL_GETEULASETTINGS
        {
            get
            {
                // Same dash-to-underscore conversion as the full settings URL, e.g. "de-DE"
                // becomes "de_DE".
                return string.Format(URL_EULA_SETTINGS , Dxu.Code.SettingsManager.CurrentSettings.LOCALE_NAME.Replace('-', '_'));
            }
        }
               
        /// <summary>
        /// eula id of surelock
        /// </summary>
        public const string SURELOCK_EULA_ID = "com_gears42_surelock:isConfigured";

        /// <summary>
        /// eula id of surefox
        /// </summary>
        public const string SUREFOX_EULA_ID = "com_gears42_surefox:isConfigured";

        /// <summary>
        /// SURELOCK 
        /// </summary>
        public const string SureLock = "SURELOCK";

        /// <summary>
        /// SUREFOX 
        /// </summary>
        public const string SureFox = "SUREFOX";

        /// <summary>
        /// com.gears42.surelock
        /// </summary>
        public const string SureLockPackageName = "com.gears42.surelock";

        /// <summary>
        ///  com.gears42.surefox
        /// </summary>
        public const string SureFoxPackageName = "com.gears42.surefox";


        /// <summary>
        /// Alpha 255 makes the colour fully opaque.
        /// </summary>
        internal static Color blueTileColor = Color.FromArgb(255, 41, 127, 214);
    }
}
