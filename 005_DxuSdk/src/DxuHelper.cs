using System.Net;
using DXUBase.Model;
using Microsoft.Win32;

namespace Dxu
{
    public enum ConnectionTypes
    {
        None, Online, Offline, File, Wifi
    }

    /// <summary>
    /// The device state the host and its plug-ins share.
    /// </summary>
    public static class DxuHelper
    {
        private const string REG_BASE = @"SOFTWARE\Velrara\DXU";
        private const string REG_SERVICE_PORT = "ServicePort";
        private const int SERVICE_PORT = 3454;

        /// <summary>
        /// Core of the device the host works with.
        /// </summary>
        public static DeviceInfoCore DevInfo { get; set; }

        /// <summary>
        /// Base URL (http://host[:port]) or bare address of the current device; null when offline.
        /// </summary>
        public static string DeviceURL { get; set; }

        public static ConnectionTypes Type { get; set; }

        public static bool EnableProxy { get; set; }

        /// <summary>
        /// The view the host shows; stored only.
        /// </summary>
        public static object CurrentView { get; set; }

        /// <summary>
        /// The UDP port of the DXU service: the value the service reads, HKLM SOFTWARE\Velrara\DXU,
        /// DWORD ServicePort, 3454 when absent or unreadable.
        /// </summary>
        public static int ServicePort
        {
            get
            {
                try
                {
                    using (RegistryKey key = Registry.LocalMachine.OpenSubKey(REG_BASE, false))
                    {
                        if (key != null)
                        {
                            return (int)key.GetValue(REG_SERVICE_PORT, SERVICE_PORT);
                        }
                    }
                }
                catch
                {
                }
                return SERVICE_PORT;
            }
        }

        public static bool IsDeviceConnected
        {
            get { return !string.IsNullOrWhiteSpace(DeviceURL) && (Type == ConnectionTypes.Online || Type == ConnectionTypes.Wifi); }
        }

        /// <summary>
        /// True when sending again may succeed: no reply (0), a timeout, or a server-side failure.
        /// </summary>
        public static bool IsResendCondition(HttpStatusCode status)
        {
            switch (status)
            {
                case 0:
                case HttpStatusCode.RequestTimeout:
                case HttpStatusCode.InternalServerError:
                case HttpStatusCode.ServiceUnavailable:
                case HttpStatusCode.GatewayTimeout:
                    return true;
            }
            return false;
        }
    }
}
