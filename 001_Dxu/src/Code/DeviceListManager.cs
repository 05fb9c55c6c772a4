/*
 * Keeps a table of discovered devices keyed by serial number and shows one tile per device in a
 * tile layout control, with a header text that counts the visible ones. Discovery events from
 * DiscoveryManager, and manual entries routed through AddDevice, each start a worker thread. That
 * thread asks the device for its getInfo reply over HTTP, or over RAPI for a RAPI channel. A reply
 * that contains deviceInfo is parsed, marked connected and merged into the table. On the
 * dispatcher thread when one exists, the merged entry gets a tile, and the deploy manifest is then
 * applied from the worker. The table is static, shared by all instances and guarded by a lock on
 * itself. AddDevice reaches the most recently constructed instance through a static field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Threading;

using log4net;
using System.Net;
using DevExpress.Xpf.LayoutControl;
using Dxu.Model;
using Dxu.Properties;
using Dxu.View;
using DXU_SDK;

namespace Dxu.Code
{
    internal class DeviceListManager
    {
        #region Data Members

        /// <summary>
        /// Static, so devices survive a new DeviceListManager. Every access locks the dictionary
        /// itself, and only one entry exists per serial number.
        /// </summary>
        private static readonly Dictionary<String, DeviceInfo> _deviceList = new Dictionary<String, DeviceInfo>();

        /// <summary>
        /// Held while DxuHelper.DevInfo is pointed at a device for a manifest call.
        /// </summary>
        internal static readonly object DevInfoLock = new object();

        /// <summary>
        /// Null for an instance built with the parameterless constructor. AddTile and GridContains
        /// check for this and then touch no tiles.
        /// </summary>
        private readonly TileLayoutControl DeviceListControl;

        /// <summary>
        /// Null for an instance built with the parameterless constructor. Work that would be posted
        /// to the UI thread then runs directly on the calling thread.
        /// </summary>
        private readonly Dispatcher Dispatcher;

        public int Count { get { lock (_deviceList) { return _deviceList.Count; } } }
        /// <summary>
        /// Counts only entries whose TileVisibility is Visible. SetHeader uses this count.
        /// </summary>
        public int VisibleCount { get { lock (_deviceList) { return _deviceList.Values.Where(x => x.TileVisibility == System.Windows.Visibility.Visible).Count(); } } }

        /// <summary>
        /// Returns a copy taken under the lock, so callers can iterate it while other threads add
        /// or remove devices.
        /// </summary>
        public static DeviceInfo[] DeviceList
        {
            get
            {
                lock (_deviceList)
                {
                    return _deviceList.Values.ToArray();
                }
            }
        }

        /// <summary>
        /// Returns null for an unknown serial. A null serial makes ContainsKey throw
        /// ArgumentNullException.
        /// </summary>
        public static DeviceInfo GetDeviceInfo(string serialNo)
        {
            lock (_deviceList)
            {
                if (_deviceList.ContainsKey(serialNo))
                {
                    return _deviceList[serialNo];
                }
                else
                {
                    return null;
                }
            }
        }


        /// <summary>
        /// Notifies that a device was added to the list.
        /// </summary>
        public static event DeviceInfoHandler OnDeviceAdded;
        public delegate void DeviceInfoHandler(Object sender, DeviceInfo device);

        public void DeviceAdded(DeviceInfo device)
        {
            // The handler is copied to a local first, so a subscriber removed between the null
            // check and the call cannot cause a null call.
            DeviceInfoHandler handler = OnDeviceAdded;
            if (handler != null)
            {
                handler(this, device);
            }
        }

        /// <summary>
        /// Delegate for an event to notify that a device was unreachable / didn't response.
        /// </summary>
        public static event DeviceInfoHandler OnDeviceNotFound;

        public void DeviceNotFound(DeviceInfo device)
        {
            // OnHttpError raises this with a null device, so handlers must accept null.
            DeviceInfoHandler handler = OnDeviceNotFound;
            if (handler != null)
            {
                handler(this, device);
            }
        }


        internal static bool HasRAPIDevice()
        {
            return (FindTheRAPIDeviceInfo() != null);
        }

        /// <summary>
        /// Updates every RAPI URL of the first device found with a RAPI channel.
        /// NotifyDeviceUrlChanged is raised even when no value changed.
        /// </summary>
        internal static void SetRapiConnected(bool connected)
        {
            DeviceInfo deviceInfo = FindTheRAPIDeviceInfo();
            if (deviceInfo == null)
            {
                log.Info("no rapi deviceinfo found to set connected to " + connected.ToString() + " for");
            }
            else
            {
                log.Info("found " + deviceInfo.SerialNumber);

                foreach (DeviceUrl url in deviceInfo.DeviceURLs)
                {
                    if (url.ChannelType == UrlType.RAPI)
                    {
                        if (url.IsConnected != connected)
                        {
                            log.Info("changing connected from " + url.IsConnected.ToString() + " to " + connected.ToString());
                            url.IsConnected = connected;
                        }
                        else
                        {
                            log.Info("connected was not changed (it's " + connected.ToString() + ")");
                        }
                    }
                }
                deviceInfo.NotifyDeviceUrlChanged();
            }

        }

        /// <summary>
        /// Returns the first match in dictionary enumeration order, so with several RAPI devices
        /// only one is ever found.
        /// </summary>
        private static DeviceInfo FindTheRAPIDeviceInfo()
        {
            lock (_deviceList)
            {
                foreach (DeviceInfo deviceInfo in _deviceList.Values)
                {
                    foreach (DeviceUrl deviceUrl in deviceInfo.DeviceURLs)
                    {
                        if (deviceUrl.ChannelType == UrlType.RAPI)
                        {
                            return deviceInfo;
                        }
                    }
                }
            }
            return null;
        }

        public static string[] CurrentAdbDeviceList
        {
            get
            {
                lock (_deviceList)
                {
                    // Pairs each device with each of its URLs and then keeps the connected ADB
                    // ones. A serial appears once for every connected ADB URL it holds.
                    return _deviceList.Values
                    .SelectMany(p => p.DeviceURLs, (x, AdbUrl) => new { SerialNumber = x.SerialNumber, AdbUrl = AdbUrl })
                    .Where(x => x.AdbUrl.ChannelType == UrlType.ADB && x.AdbUrl.IsConnected)
                    .Select(x => x.SerialNumber).ToArray();
                }
            }
        }


        /// <summary>
        /// Shouldn't be required, but may only be useful for refreshing
        /// </summary>
        internal void Reset()
        {
            log.Info("");
            DeviceListControl.Children.Clear();
            try
            {
                List<DeviceInfo> manuallyAddedDevices = new List<DeviceInfo>();
                lock (_deviceList)
                {
                    // The key array is rebuilt each pass, but the dictionary does not change
                    // inside this loop, so index i walks the keys in one consistent order.
                    if (_deviceList.Count > 0)
                    {
                        for (int i = 0; i < _deviceList.Count; i++)
                        {
                            string[] keys = _deviceList.Keys.ToArray<string>();
                            DeviceInfo deviceInfo = _deviceList[keys[i]];
                            if (deviceInfo.IsManuallyAdded)
                            {
                                manuallyAddedDevices.Add(deviceInfo);

                            }
                        }
                    }
                    // Only manually added devices survive. Each is put back into the table before
                    // AddTile, because AddTile reads the entry by serial number and would throw if
                    // it were missing.
                    _deviceList.Clear();
                    for (int i = 0; i < manuallyAddedDevices.Count; i++)
                    {
                        DeviceInfo deviceInfo = manuallyAddedDevices[i];
                        _deviceList.Add(deviceInfo.SerialNumber, deviceInfo);
                        AddTile(deviceInfo);
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error(ex);
            }
            // The discovered devices dropped above come back through OnDeviceDiscovered once
            // discovery runs again.
            DiscoveryManager.ClearAdbDeviceList();
            DiscoveryManager.DiscoverAllNearbyDevices();
            SetHeader();

        }

        #endregion Data Members

        #region Construct
        private static readonly ILog log = LogManager.GetLogger(typeof(DeviceListManager));
        public System.Threading.Thread DiscoveryListenerThread;

        /// <summary>
        /// Set by both constructors, so AddDevice always targets the most recently built instance.
        /// </summary>
        static DeviceListManager instance;


        internal DeviceListManager(TextBlock header, TileLayoutControl listControl, Dispatcher dispatcher)
        {
            log.Info("");
            instance = this;
            this.DeviceListControl = listControl;
            this.Dispatcher = dispatcher;
            this.Header = header;
            // The handler is attached before discovery starts, so no early discovery event is
            // missed.
            DiscoveryManager.OnDeviceDiscovered += OnDeviceDiscovered;

            DiscoveryManager.DiscoverAllNearbyDevices();

            // Devices already in the static table from earlier discovery get tiles here. An
            // exception stops the remaining tiles from being added and is only logged.
            DeviceInfo[] deviceInfos = DeviceList;
            if (deviceInfos.Length > 0)
            {
                try
                {
                    foreach (DeviceInfo deviceInfo in deviceInfos)
                    {
                        AddTile(deviceInfo);
                    }
                }
                catch (Exception ex)
                {
                    log.Error(ex);
                }
            }
        }

        /// <summary>
        /// Builds an instance with no tile control, dispatcher or header. Discovered devices are
        /// still added to the table, but no tiles are made.
        /// </summary>
        internal DeviceListManager()
        {
            instance = this;
            DiscoveryManager.OnDeviceDiscovered += OnDeviceDiscovered;

            DiscoveryManager.DiscoverAllNearbyDevices();
        }



        internal static DeviceUrl GetAdbDeviceUrl(string serialNo)
        {
            DeviceInfo deviceInfo = GetDeviceInfo(serialNo);
            if (deviceInfo == null)
            {
                return null;
            }
            // Returns the first ADB URL of the device, or null when the device is unknown or has
            // no ADB URL.
            return deviceInfo.DeviceURLs.Where(x => x.ChannelType == UrlType.ADB).FirstOrDefault();
        }

        /// <summary>
        /// will only be used for a manually entered ip address (when the discovery call failed)
        /// </summary>
        /// <param name="deviceUrl"></param>
        /// <param name="showErrorMessage"></param>
        internal static void AddDevice(DeviceUrl deviceUrl, Boolean showErrorMessage)
        {
            log.Info("instance is" + (instance == null ? "" : " not") + " null deviceUrl=" + deviceUrl + " showErrMsg=" + showErrorMessage.ToString());
            if ((instance != null) && deviceUrl != null)
            {
                // A manual entry takes the same path as a discovery. The bool sender decides
                // whether errors are shown.
                instance.OnDeviceDiscovered(showErrorMessage, new DiscoveryEventArgs(deviceUrl));
            }
        }


        #endregion Construct


        /// <summary>
        /// Each event gets its own thread, so the blocking getInfo request never runs on the thread
        /// that raised the event. The error-showing variant is chosen when the bool sender is true
        /// or, without one, when ShowErrorMessage is set.
        /// </summary>
        private void OnDeviceDiscovered(object sender, DiscoveryEventArgs e)
        {

            log.Info("http:" + e.DeviceURL.ToHttpUrl() +
                        " vnc:" + e.DeviceURL.ToVncUrl() +
                        " manifest:" + e.DeployManifest +
                        " showerrmsg:" + (sender is bool ? (Boolean)sender : e.ShowErrorMessage).ToString());
            /*  OnDeviceDiscovered sometimes gets called with the ShowErrorMessage set to false
             *  and the actual value passed in via the sender. */
            if ((sender is bool ? (Boolean)sender : e.ShowErrorMessage))
            {
                new System.Threading.Thread(this.invokeDeviceDiscoveredWithErrorMessage).Start(e);
            }
            else
            {
                new System.Threading.Thread(this.invokeDeviceDiscovered).Start(e);
            }
        }

        private void OnHttpError(String message, String URL, HttpStatusCode code)
        {
            log.Info("");
            // Headless runs have no dispatcher and show no message.
            if (Dispatcher != null) Dispatcher.BeginInvoke(new Action(() =>
           {
               int end = URL.IndexOf('g') - 1;
               DevExpress.Xpf.Core.DXMessageBox.Show((end > 0 ? URL.Substring(0, end) : URL) + " : " + Resources.deviceNotFound);
           }));

            // Raised on the calling worker thread whether or not a message was shown.
            DeviceNotFound(null);
        }

        /// <summary>
        /// Worker thread body that reports failures to the user. AUTH_FAIL and unclassified codes
        /// end silently here, and OTHER_FAIL shows the not-found message. A RAPI channel is tried
        /// only when RapiHelper reports a connection, and an empty RAPI reply shows the same
        /// message.
        /// </summary>
        private void invokeDeviceDiscoveredWithErrorMessage(Object discoveryArgs)
        {
            log.Info("");
            DiscoveryEventArgs args = discoveryArgs as DiscoveryEventArgs;
            HttpStatusCode httpStatusCode = 0;
            String contents = null;
            if (args != null)
            {
                String URL;
                // The HTTP path needs a real URL. A null, blank or "RAPI" value falls through to
                // the RAPI branch, which acts only if the channel type is RAPI.
                if ((URL = args.DeviceURL.ToHttpUrl()) != null && !String.IsNullOrWhiteSpace(URL) && !URL.Equals("RAPI"))
                {
                    httpStatusCode = HttpUtil.Get(HttpUtil.EndpointUrl(URL, "getInfo"), null, DxuHelper.EnableProxy, out contents);
                    switch (CommManager.ResponseType(httpStatusCode))
                    {
                        case HttpStatusType.AUTH_FAIL:
                            break;
                        case HttpStatusType.SUCCESS:
                            {
                                OnHttpResult(httpStatusCode, contents, args);
                                break;
                            }
                        case HttpStatusType.OTHER_FAIL:
                            OnHttpError(String.Format("Error {0}", httpStatusCode), URL, httpStatusCode);
                            break;
                        default:
                            break;
                    }
                }
                else if (args.DeviceURL.ChannelType == UrlType.RAPI)
                {
                    if (RapiHelper.Connected)
                    {
                        String response = RapiHelper.GetDeviceInfo();
                        if (String.IsNullOrWhiteSpace(response))
                        {
                            OnHttpError("GetInfo Failed", "RAPI", HttpStatusCode.NotFound);
                        }
                        else
                        {
                            OnHttpResult(HttpStatusCode.OK, response, args);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Quiet variant of the worker: only a 200 reply or a non-empty RAPI reply is used, and
        /// every failure ends without a message.
        /// </summary>
        private void invokeDeviceDiscovered(Object discoveryArgs)
        {
            log.Info("");
            DiscoveryEventArgs args = discoveryArgs as DiscoveryEventArgs;
            HttpStatusCode httpStatusCode = 0;
            String contents = null;
            if (args != null)
            {
                String URL;
                if ((URL = args.DeviceURL.ToHttpUrl()) != null && !String.IsNullOrWhiteSpace(URL) && !URL.Equals("RAPI"))
                {
                    httpStatusCode = HttpUtil.Get(HttpUtil.EndpointUrl(URL, "getInfo"), null, DxuHelper.EnableProxy, out contents);
                    if (httpStatusCode == HttpStatusCode.OK)
                    {
                        OnHttpResult(httpStatusCode, contents, args);
                    }
                }
                else if (args.DeviceURL.ChannelType == UrlType.RAPI)
                {
                    if (RapiHelper.Connected)
                    {
                        String response = RapiHelper.GetDeviceInfo();
                        if (String.IsNullOrWhiteSpace(response))
                        {
                            return;
                        }
                        else
                        {
                            OnHttpResult(HttpStatusCode.OK, response, args);

                        }
                    }
                }
            }
        }

        /// <summary>
        /// Interrupting a live listener thread throws ThreadInterruptedException in it when it
        /// blocks or waits. A device that has answered ends that wait early.
        /// </summary>
        private void CheckWaitThread()
        {
            if (DiscoveryListenerThread != null && DiscoveryListenerThread.IsAlive)
            {
                try
                {
                    DiscoveryListenerThread.Interrupt();
                }
                catch (Exception e)
                {
                    log.Error(e);
                }
            }
        }

        /// <summary>
        /// Looks for a valid deviceInfo XML reply and adds the device it describes
        /// </summary>
        /// <param name="ResponseCode"></param>
        /// <param name="HttpContents"></param>
        private void OnHttpResult(HttpStatusCode ResponseCode, String HttpContents, DiscoveryEventArgs discoveryArgs)
        {
            log.Info("response:" + ResponseCode + " content:" + (HttpContents == null ? "null" : "length=" + HttpContents.Length));

            /* Found with the discovery protocol. Stop the finding method */
            if (ResponseCode == HttpStatusCode.OK &&
                !String.IsNullOrWhiteSpace(HttpContents))
            {
                // Runs for any 200 reply with content, even one that later fails the deviceInfo
                // check below.
                CheckWaitThread();
                if (discoveryArgs != null)
                {
                    String sURL = discoveryArgs.DeviceURL.ToHttpUrl();
                    log.Info("SUCCESS: GetHttpContents " + sURL);

                    if (!String.IsNullOrWhiteSpace(HttpContents) && HttpContents.Contains("deviceInfo"))
                    {
                        // A reply without the text "deviceInfo", or one that getInstance turns
                        // into null, is ignored without a message.
                        DeviceInfo deviceInfo = DeviceInfo.getInstance(HttpContents, discoveryArgs.DeviceURL);
                        if (deviceInfo != null)
                        {
                            if (Dispatcher != null)
                            {
                                // Tile and header work touch WPF controls, so they are posted to
                                // the dispatcher thread. Single throws unless the parsed device
                                // holds exactly one URL.
                                Dispatcher.BeginInvoke(new Action(() =>
                                    {
                                        deviceInfo.DeviceURLs.Single().IsConnected = true;
                                        AddDeviceToGrid(deviceInfo);
                                    }));
                            }
                            else
                            {
                                deviceInfo.DeviceURLs.Single().IsConnected = true;
                                AddDeviceToGrid(deviceInfo);
                            }

                            // Runs on the worker thread right away, so it can finish before the
                            // posted grid update has run.
                            ApplyDeployManifest(discoveryArgs, deviceInfo);

                        }
                    }
                }
            }

        }


        /// <summary>
        /// Merges by serial number. For a known serial, the new URL is folded into the stored entry
        /// and the freshly parsed DeviceInfo is dropped. DeviceAdded is raised in both cases while
        /// the table lock is held, so handlers run under that lock.
        /// </summary>
        private void AddDeviceToGrid(DeviceInfo deviceInfo)
        {
            lock (_deviceList)
            {
                log.Info("serial:" + deviceInfo.SerialNumber);
                if (_deviceList.ContainsKey(deviceInfo.SerialNumber))
                {
                    _deviceList[deviceInfo.SerialNumber].AddOrUpdateDeviceUrl(deviceInfo.DeviceURLs.SingleOrDefault());
                    if (!GridContains(deviceInfo))
                    {
                        AddTile(deviceInfo);
                    }
                }
                else
                {
                    _deviceList.Add(deviceInfo.SerialNumber, deviceInfo);
                    if (DeviceListControl != null)
                    {
                        AddTile(deviceInfo);
                    }
                }
                DeviceAdded(deviceInfo);
            }
        }

        /// <summary>
        /// Adds a tile only when the grid has none for this serial. The tile binds to the stored
        /// table entry rather than the object passed in, so the entry must already be in the table.
        /// </summary>
        private void AddTile(DeviceInfo deviceInfo)
        {
            if (DeviceListControl == null)
            {
                return;
            }
            String device = "serial:" + deviceInfo.SerialNumber;
            if (!GridContains(deviceInfo))
            {

                log.Info("adding new device " + device);
                DeviceListControl.Children.Add(GetDeviceTile(_deviceList[deviceInfo.SerialNumber]));
                SetHeader();

            }
            else
            {
                log.Info("skipping add, device already present " + device);
            }
        }

        /// <summary>
        /// Tag holds the serial number, which GridContains and GetTileFromGrid match on. Activating
        /// the tile navigates to DesktopConfigurationUtilityView with the device as its parameter.
        /// </summary>
        private DeviceTile GetDeviceTile(DeviceInfo deviceInfo)
        {
            DeviceTile deviceTile = new DeviceTile() { Background = new System.Windows.Media.SolidColorBrush(Utility.AppConsts.blueTileColor), Tag = deviceInfo.SerialNumber, DataContext = deviceInfo };
            DevExpress.Xpf.WindowsUI.Navigation.Navigation.SetNavigateTo(deviceTile, "DesktopConfigurationUtilityView");
            DevExpress.Xpf.WindowsUI.Navigation.Navigation.SetNavigationParameter(deviceTile, deviceInfo);
            return deviceTile;

        }

        /// <summary>
        /// Drops every entry whose tile is not visible, along with its tile. After a removal, i is
        /// decremented so the entry that moved into that slot is still checked. With three entries
        /// where the second is hidden, i goes from 1 back to 0 and then to 1 again, which now
        /// checks the former third entry. The header is not refreshed here.
        /// </summary>
        internal void RefreshDeviceList()
        {
            log.Info("");
            lock (_deviceList)
            {
                for (int i = 0; i < _deviceList.Count; i++)
                {
                    String[] keys = _deviceList.Keys.ToArray<string>();
                    DeviceInfo dinfo = _deviceList[keys[i]];
                    if (dinfo.TileVisibility != System.Windows.Visibility.Visible)
                    {
                        _deviceList.Remove(keys[i]);
                        DeviceTile devTile = GetTileFromGrid(keys[i]);
                        DeviceListControl.Children.Remove(devTile);
                        i--;
                    }
                }
            }
        }
        readonly TextBlock Header;
        /// <summary>
        /// Zero visible devices shows the none text, exactly one shows the singular text and any
        /// more show the plural text.
        /// </summary>
        internal void SetHeader()
        {
            int count = this.VisibleCount;

            if (count < 1)
            {
                Header.Text = Resources.noAvailableDevice;
            }
            else if (count == 1)
            {
                Header.Text = Resources.availableDevice;
            }
            else
            {
                Header.Text = Resources.availableDevices;
            }


        }

        /// <summary>
        /// Object.Equals on the string Tag compares by value, so any tile carrying the same serial
        /// counts as present.
        /// </summary>
        private bool GridContains(DeviceInfo deviceInfo)
        {
            if (DeviceListControl != null && DeviceListControl.Children != null && DeviceListControl.Children.Count > 0)
            {
                foreach (var ctrl in DeviceListControl.Children)
                {
                    var element = ctrl as DeviceTile;
                    if (element != null &&
                        Object.Equals(element.Tag, deviceInfo.SerialNumber))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the first tile whose Tag equals the serial, or null when there is none.
        /// </summary>
        private DeviceTile GetTileFromGrid(String SerialNumber)
        {
            if (DeviceListControl != null && DeviceListControl.Children != null && DeviceListControl.Children.Count > 0)
            {
                foreach (var ctrl in DeviceListControl.Children)
                {
                    var element = ctrl as DeviceTile;
                    if (element != null &&
                        Object.Equals(element.Tag, SerialNumber))
                    {
                        return element;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Asks the user for the device password and retries the getInfo request
        /// </summary>
        /// <param name="userObject"></param>
        public void OnAuthenticationRequested(Object userObject, Boolean IsFailed)
        {
            DiscoveryEventArgs args = userObject as DiscoveryEventArgs;
            HttpStatusCode result = 0;
            String contents = null;
            if (args == null)
            {
                return;
            }

            String ipAdd = args.DeviceURL.ToHttpUrl();
            Action toInvoke =
            () =>
            {
                DevicePassword pw = new DevicePassword(ipAdd, IsFailed);
                pw.ShowDialog();
                result = HttpUtil.Get(HttpUtil.EndpointUrl(ipAdd, "getInfo"), null, DxuHelper.EnableProxy, out contents);
                switch (CommManager.ResponseType(result))
                {
                    case HttpStatusType.AUTH_FAIL:
                        {
                            OnAuthenticationRequested(userObject, HttpUtil.IsAuthenticationFailure(result, HttpUtil.GetHostCredentials(ipAdd)));
                            break;
                        }
                    case HttpStatusType.SUCCESS:
                        {
                            OnHttpResult(result, contents, args);
                            break;
                        }
                    case HttpStatusType.OTHER_FAIL:
                        break;
                    default:
                        break;
                }

                return;
            };


            // With a dispatcher, the try covers only the posting of the action. Without one, it
            // also covers the dialog and the request.
            try
            {
                if (Dispatcher != null)
                {
                    Dispatcher.BeginInvoke(toInvoke);
                }
                else
                {
                    toInvoke();
                }
            }
            catch (Exception ex)
            {
                log.Error(ex);
            }

        }

        /// <summary>
        /// This iterates a snapshot of the table.
        /// </summary>
        internal static void RefreshDeviceConnectivities()
        {
            // Works on a snapshot, so NotifyDeviceUrlChanged handlers run without the table lock.
            foreach (DeviceInfo deviceinfo in DeviceList)
            {
                deviceinfo.NotifyDeviceUrlChanged();
            }
        }

        /// <summary>
        /// Does nothing without discovery arguments. It passes the device's HTTP URL, OS type,
        /// version, firmware and the manifest carried by the discovery event to
        /// HttpUtil.ApplyDeployManifest.
        /// </summary>
        private void ApplyDeployManifest(DiscoveryEventArgs discoveryArgs, DeviceInfo deviceInfo)
        {
            if (discoveryArgs == null)
            {
                return;
            }

            // The type stays NONE unless the OS string contains "windows" in any case. A null
            // OperatingSystem throws here.
            OSType type = OSType.NONE;
            if (deviceInfo.OperatingSystem.IndexOf("windows", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                type = OSType.Windows;
            }

            // DxuHelper.DevInfo is static, so it points at this device only for the duration of
            // the call and is then restored, one discovery thread at a time.
            lock (DevInfoLock)
            {
                var sdkDevInfo = DxuHelper.DevInfo;
                DxuHelper.DevInfo = deviceInfo.core;
                Dxu.Utility.HttpUtil.ApplyDeployManifest(discoveryArgs.DeviceURL.ToHttpUrl(), type, deviceInfo.version, deviceInfo.Firmware, discoveryArgs.DeployManifest);
                DxuHelper.DevInfo = sdkDevInfo;
            }
        }
    }
}
