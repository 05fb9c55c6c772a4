using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Dxu.Model;
using Dxu.Utility;
using log4net;

namespace Dxu.Code
{
    /// <summary>
    /// Finds devices on every channel: Wi-Fi (the UDP query, answered through UdpListener), ADB (each new
    /// device's HTTP and VNC ports forwarded to this PC) and the RAPI cradle link.
    /// </summary>
    public static class DiscoveryManager
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(DiscoveryManager));

        /// <summary>
        /// Raised with a null sender; the args say whether a failed request is shown.
        /// </summary>
        public static event EventHandler<DiscoveryEventArgs> OnDeviceDiscovered;

        /// <summary>
        /// ADB serials already forwarded and reported.
        /// </summary>
        private static readonly List<string> adbDevices = new List<string>();

        public static void DiscoverAllNearbyDevices()
        {
            new Thread(() =>
            {
                UdpListener.BroadcastPcDiscoveryMessage();
                CheckAddedAdbDevices();
                CheckAddedRAPIDevices();
            }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Thread start: raises OnDeviceDiscovered for a DiscoveryEventArgs.
        /// </summary>
        public static void InvokeDiscoveryCallback(object args)
        {
            var handler = OnDeviceDiscovered;
            if (handler != null && args is DiscoveryEventArgs)
            {
                handler(null, (DiscoveryEventArgs)args);
            }
        }

        public static void ClearAdbDeviceList()
        {
            lock (adbDevices)
            {
                adbDevices.Clear();
            }
        }

        /// <summary>
        /// Reports each attached ADB device not reported yet, at 127.0.0.1 on the local ports forwarded to it.
        /// </summary>
        public static bool CheckAddedAdbDevices()
        {
            AdbHelper.AdbStart();
            bool added = false;
            DxuSettings settings = SettingsManager.CurrentSettings;
            foreach (KeyValuePair<string, string> device in AdbHelper.AdbDevices().Where(d => d.Value == "device"))
            {
                int httpPort = FreeTcpPort(), vncPort = FreeTcpPort();
                lock (adbDevices)
                {
                    if (adbDevices.Contains(device.Key))
                    {
                        continue;
                    }
                    if (!AdbHelper.AdbForward(device.Key, settings.DEVICE_HTTP_PRIMARY_PORT, httpPort))
                    {
                        continue;
                    }
                    AdbHelper.AdbForward(device.Key, settings.DEVICE_VNC_PRIMARY_PORT, vncPort);
                    adbDevices.Add(device.Key);
                }
                log.Info("adb device " + device.Key);
                InvokeDiscoveryCallback(new DiscoveryEventArgs(new DeviceUrl { ChannelType = UrlType.ADB, IPv4Address = AppConsts.ADB_IP_ADDRESS, HttpPort = httpPort, VncPort = vncPort }));
                added = true;
            }
            return added;
        }

        /// <summary>
        /// Marks the listed devices whose ADB serial is gone as no longer connected over ADB.
        /// </summary>
        public static void CheckRemovedAdbDevices()
        {
            Dictionary<string, string> attached = AdbHelper.AdbDevices();
            foreach (string serial in DeviceListManager.CurrentAdbDeviceList.Where(s => !attached.ContainsKey(s)))
            {
                log.Info("adb device removed " + serial);
                lock (adbDevices)
                {
                    adbDevices.Remove(serial);
                }
                DeviceListManager.GetAdbDeviceUrl(serial).IsConnected = false;
            }
            DeviceListManager.RefreshDeviceConnectivities();
        }

        public static void CheckAddedRAPIDevices()
        {
            if (!RapiHelper.Connected)
            {
                return;
            }
            if (DeviceListManager.HasRAPIDevice())
            {
                DeviceListManager.SetRapiConnected(true);
            }
            else
            {
                InvokeDiscoveryCallback(new DiscoveryEventArgs(new DeviceUrl { ChannelType = UrlType.RAPI }));
            }
        }

        public static void CheckRemovedRAPIDevices()
        {
            // The link is opened again, so a device taken out of the cradle reads as not connected.
            RapiHelper.Reset();
            if (!RapiHelper.Connected)
            {
                DeviceListManager.SetRapiConnected(false);
            }
        }

        private static int FreeTcpPort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }
    }
}
