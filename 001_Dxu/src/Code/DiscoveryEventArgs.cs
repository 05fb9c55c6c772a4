using System;
using Dxu.Model;

namespace Dxu.Code
{
    /// <summary>
    /// A device found by discovery or added by hand. A deploy manifest makes the device list run it on the device.
    /// </summary>
    public class DiscoveryEventArgs : EventArgs
    {
        public DiscoveryEventArgs(DeviceUrl deviceUrl) : this(deviceUrl, false, false, null)
        {
        }

        public DiscoveryEventArgs(DeviceUrl deviceUrl, bool showErrorMessage, bool unused, string deployManifest)
        {
            DeviceURL = deviceUrl;
            ShowErrorMessage = showErrorMessage;
            DeployManifest = deployManifest;
        }

        public DeviceUrl DeviceURL { get; private set; }

        public bool ShowErrorMessage { get; private set; }

        public string DeployManifest { get; private set; }
    }
}
