/*
 * Holds one device's identity, connection channels and configuration for WPF binding, and raises
 * PropertyChanged when a tracked value changes. Instances come from loadFromFile or getInstance.
 * Both parse the dictionary that UIEngine.getDeviceInfo pulls out of an XML string, and both
 * publish the new core record to DxuHelper.DevInfo. Some getters do work on first read: ConfigView
 * pulls the settings XML from the device and builds views from it, and DeviceImage fetches a
 * picture that DeviceBitmap decodes. Fetches go through the preferred connected URL, or through
 * RapiHelper when any RAPI URL is listed. An authentication status can bring up a password dialog
 * on the reading thread's dispatcher.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Media.Imaging;
using DXUBase.Model;
using Dxu.Code;
using Dxu.Properties;
using Dxu.Utility;
using Dxu.View;
using log4net;
using UI_Engine;
using UI_Engine.UI;

namespace Dxu.Model
{
    public class DeviceInfo : INotifyPropertyChanged
    {
        public const String UNKNOWN = "Unknown";
        /// <summary>
        /// Backing record for Model, OperatingSystem and Firmware. Both factories create it first
        /// in their initializers, because those setters read and write it.
        /// </summary>
        public DeviceInfoCore core;
        private static readonly log4net.ILog log = LogManager.GetLogger(typeof(DeviceInfo));
        public bool IsManuallyAdded { get; set; }
        public string FilePath { get; set; }

        public string FilePassword { get; set; }

        /// <summary>
        /// Set only when the parsed info dictionary is non-null: from the "version" entry in
        /// loadFromFile, from schema.version in getInstance. Otherwise it keeps the enum's default.
        /// </summary>
        public schema version;

        public string Model
        {
            get { return core.Model; }

            private set
            {
                if (!String.Equals(core.Model, value))
                {
                    core.Model = value;
                    NotifyPropertyChanged("Model");
                }
            }
        }

        private Views _configView;

        public Views ConfigView
        {
            get
            {
                if (null == _configView)
                {
                    // Dispatcher.FromThread returns null when the reading thread has no
                    // dispatcher. In that case, if a password prompt is needed, it runs directly
                    // on this thread.
                    _configView = GetConfigView(System.Windows.Threading.Dispatcher.FromThread(Thread.CurrentThread));
                }

                return _configView;
            }
            set { _configView = value; }
        }

        private string _deviceImage;

        public string DeviceImage
        {
            get
            {
                // Blank text and the UNKNOWN placeholder both count as no image. Every such read
                // tries the fetch again.
                if (!String.IsNullOrWhiteSpace(_deviceImage) && !String.Equals(_deviceImage, UNKNOWN))
                {
                    return _deviceImage;
                }

                // The fetch result is not checked. On success, HttpGetDeviceImage writes
                // _deviceImage directly, so this read returns the new Base64 text; on failure it
                // returns the old value.
                HttpGetDeviceImage(System.Windows.Threading.Dispatcher.FromThread(Thread.CurrentThread));
                return _deviceImage;
            }
            private set
            {
                if (!String.Equals(value, _deviceImage))
                {
                    _deviceImage = value;
                    // Clearing the decoded bitmap makes the next DeviceBitmap read decode the new
                    // string, and the second notification tells bindings about that.
                    _pngBitmap = null;
                    NotifyPropertyChanged("DeviceImage");
                    NotifyPropertyChanged("DeviceBitmap");
                }
            }
        }

        private BitmapSource _pngBitmap;

        public BitmapSource DeviceBitmap
        {
            get
            {
                if (null == _pngBitmap)
                {
                    // Reading DeviceImage here can trigger the device fetch on this thread when no
                    // image text is held yet.
                    _pngBitmap = GetDeviceBitmap(DeviceImage);
                    if (null == _pngBitmap)
                    {
                        //if image not served from device,  use local image
                        _pngBitmap = new BitmapImage(new Uri("pack://application:,,,/Images/device_logo.png", UriKind.Absolute));
                    }
                }

                return _pngBitmap;
            }
        }

        public BitmapSource ConnectionBitmap
        {
            get
            {
                if (IsConnected)
                {
                    // A new BitmapImage is built on each read. Bindings re-read it when
                    // NotifyDeviceUrlChanged raises ConnectionBitmap.
                    return new BitmapImage(new Uri("pack://application:,,,/Images/checked.jpg", UriKind.Absolute));
                }
                else
                {
                    return new BitmapImage(new Uri("pack://application:,,,/Images/disconnect.png", UriKind.Absolute));
                }
            }
        }

        private string _configXml;

        public string ConfigXML
        {
            get { return _configXml; }
            private set
            {
                if (!String.Equals(value, _configXml))
                {
                    _configXml = value;
                    NotifyPropertyChanged("ConfigXML");
                }
            }
        }
        /// <summary>
        /// Info-dictionary key prefixes. GetInfoVal tries PREFV1 first and falls back to PREFV2.
        /// </summary>
        private static String PREFV1 = "deviceInfo:";
        private static String PREFV2 = "deviceInfo.";
        private string _scanner;

        public string ScannerDescription
        {
            get { return _scanner; }
            private set
            {
                if (!String.Equals(value, _scanner))
                {
                    _scanner = value;
                }
            }
        }

        private string _keyboard;

        public string KeyboardDescription
        {
            get { return _keyboard; }
            private set
            {
                if (!String.Equals(value, _keyboard))
                {
                    _keyboard = value;
                    NotifyPropertyChanged("KeyboardDescription");
                }
            }
        }

        public string OperatingSystem
        {
            get { return core.OperatingSystem; }
            private set
            {
                if (!String.Equals(value, core.OperatingSystem))
                {
                    core.OperatingSystem = value;
                    NotifyPropertyChanged("OperatingSystem");
                }
            }
        }

        public string Firmware
        {
            get { return core.Firmware; }
            private set
            {
                if (!String.Equals(value, core.Firmware))
                {
                    core.Firmware = value;
                    NotifyPropertyChanged("Firmware");
                }
            }
        }

        private string _sdkVersion;

        public string SDKVersion
        {
            get { return _sdkVersion; }
            private set
            {
                if (!String.Equals(value, _sdkVersion))
                {
                    _sdkVersion = value;
                    NotifyPropertyChanged("SDKVersion");
                }
            }
        }

        private string _serialNo;

        public string SerialNumber
        {
            get { return _serialNo; }
            private set
            {
                if (!String.Equals(value, _serialNo))
                {
                    _serialNo = value;
                    NotifyPropertyChanged("SerialNumber");
                }
            }
        }

        private string _batteryCharge;

        public string BatteryCharge
        {
            get { return _batteryCharge; }
            private set
            {
                // The prefix is added before the comparison. Setting "85%" stores "Charge 85%",
                // and setting it again raises nothing. The UNKNOWN placeholder becomes "Charge
                // Unknown".
                var charge = "Charge " + value;
                if (!String.Equals(charge, _batteryCharge))
                {
                    _batteryCharge = charge;
                    NotifyPropertyChanged("BatteryCharge");
                }
            }
        }

        private DxuSchema _schema;

        public DxuSchema Schema
        {
            get { return _schema; }
            private set
            {
                if (_schema != null)
                {
                    //Schema can only be assigned once.
                    //See getInstance method below
                    throw new Exception("schema can only be set once");
                }
                // The factories' initializers are the one assignment; any later set throws.
                _schema = value;
            }
        }
        private string _batteryChemistry;

        public string BatteryChemistry
        {
            get { return _batteryChemistry; }
            private set
            {
                // UNKNOWN, "NONE", empty and null all collapse to one display text, so switching
                // between them raises no notification.
                var chemistry = value == UNKNOWN || value == "NONE" || value == "" || value == null ? "Chemistry Unknown" : value;
                if (!String.Equals(chemistry, _batteryChemistry))
                {
                    _batteryChemistry = chemistry;
                    NotifyPropertyChanged("BatteryChemistry");
                }
            }
        }

        private string _wifiDescription;

        public string WifiDescription
        {
            get { return _wifiDescription; }
            private set
            {
                var newValue = value == UNKNOWN || value == "NONE" || value == "" || value == null ? "Radio Type Unknown" : value;
                if (!String.Equals(newValue, _wifiDescription))
                {
                    _wifiDescription = newValue;
                    NotifyPropertyChanged("WifiDescription");
                }
            }
        }

        /// <summary>
        /// Keyed in practice by ChannelType: AddOrUpdateDeviceUrl is the only adder, and it drops
        /// any entry with the same channel first. So the set holds at most one URL per channel
        /// type.
        /// </summary>
        readonly HashSet<DeviceUrl> _deviceUrls = new HashSet<DeviceUrl>();

        public DeviceUrl[] DeviceURLs
        {
            get
            {
                lock (_deviceUrls)
                {
                    // Returns a copy taken under the lock, so callers can iterate without holding
                    // it. Each read allocates a new array.
                    return _deviceUrls.ToArray();
                }
            }
        }

        public void AddOrUpdateDeviceUrl(DeviceUrl url)
        {
            lock (_deviceUrls)
            {
                // SingleOrDefault cannot see two matches because of the one-per-channel rule kept
                // by this method.
                var existing = _deviceUrls.Where(x => x.ChannelType == url.ChannelType).SingleOrDefault();
                if (existing != null)
                {
                    _deviceUrls.Remove(existing);
                }
                _deviceUrls.Add(url);
            }

            // Raised after the lock is released, so handlers that read DeviceURLs take the lock
            // afresh.
            NotifyDeviceUrlChanged();
        }

        public void RemoveDeviceUrl(DeviceUrl url)
        {
            // HashSet.Remove does nothing when no equal entry is present, but the notifications
            // are raised either way.
            _deviceUrls.Remove(url);
            NotifyDeviceUrlChanged();
        }

        internal void NotifyDeviceUrlChanged()
        {
            // Every property derived from the URL set is listed here. A new property that depends
            // on DeviceURLs needs its name added, or bindings will not refresh.
            NotifyPropertyChanged("DeviceURLs");
            NotifyPropertyChanged("DisplayName");
            NotifyPropertyChanged("DisplayAddress");
            NotifyPropertyChanged("PreferedVncUrl");
            NotifyPropertyChanged("PreferedHttpUrl");
            NotifyPropertyChanged("IsConnected");
            NotifyPropertyChanged("ConnectionBitmap");
            NotifyPropertyChanged("IPv4Add");
            NotifyPropertyChanged("HttpPort");
            NotifyPropertyChanged("VncPort");
        }

        public string DisplayName
        {
            get
            {
                // For example, a device with no model info and no URLs shows "Unknown (Not
                // Connected)".
                return String.Format("{0} ({1})", this.Model, DisplayAddress);
            }
        }

        /// <summary>
        /// Displaying address of this device
        /// </summary>
        public string DisplayAddress
        {
            get
            {
                // With no connected URL, the text depends on whether the instance came from a
                // file: a non-blank FilePath gives "Configuration File".
                DeviceUrl prefferedUrl = GetPrefferedDeviceUrl();

                if (null == prefferedUrl)
                {
                    if (String.IsNullOrWhiteSpace(FilePath))
                    {
                        return "Not Connected";
                    }
                    else
                    {
                        return "Configuration File";
                    }
                }

                switch (prefferedUrl.ChannelType)
                {
                    case UrlType.ADB:
                        return Properties.Resources.connectedViaADB;

                    case UrlType.USB:
                    case UrlType.RAPI:
                        return Properties.Resources.connectedViaUSB;

                    default:
                        return "http://" + IPv4Add;
                }
            }
        }

        public string PreferedVncUrl
        {
            get
            {
                DeviceUrl prefferedUrl = GetPrefferedDeviceUrl();
                if (null != prefferedUrl)
                {
                    return prefferedUrl.ToVncUrl();
                }

                return null;
            }
        }

        public string PreferedHttpUrl
        {
            get
            {
                DeviceUrl prefferedUrl = GetPrefferedDeviceUrl();
                if (null != prefferedUrl)
                {
                    return prefferedUrl.ToHttpUrl();
                }

                return null;
            }
        }

        public UrlType UrlType
        {
            get
            {
                DeviceUrl prefferedUrl = GetPrefferedDeviceUrl();
                if (null == prefferedUrl)
                {
                    return UrlType.OFFLINE;
                }
                else
                {
                    return prefferedUrl.ChannelType;
                }
            }
        }

        /// <summary>
        /// Returns the preffered device url in the order.
        ///      ADB -> USB -> WIFI -> RAPI.
        /// 
        /// If dosnt haveany device url online, returns null
        /// </summary>
        private DeviceUrl GetPrefferedDeviceUrl()
        {
            // DeviceURLs is never null because it comes from ToArray, so the length test does the
            // work. The property is read twice here, and each read copies the set under the lock.
            if (DeviceURLs == null || DeviceURLs.Length < 1)
            {
                return null;
            }

            // onlineUrls is a lazy filter over one snapshot array; Count() and each channel lookup
            // below re-run it.
            var onlineUrls = DeviceURLs.Where(x => x.IsConnected);

            if (onlineUrls != null && onlineUrls.Count() > 0)
            {
                // A connected URL whose channel type is none of these four is not picked, so the
                // method returns null for it. The one-per-channel rule keeps SingleOrDefault from
                // throwing.
                return onlineUrls.Where(x => x.ChannelType == UrlType.ADB).SingleOrDefault() ??
                                onlineUrls.Where(x => x.ChannelType == UrlType.USB).SingleOrDefault() ??
                                onlineUrls.Where(x => x.ChannelType == UrlType.WIFI).SingleOrDefault() ??
                                onlineUrls.Where(x => x.ChannelType == UrlType.RAPI).SingleOrDefault() ??
                                null;
            }

            return null;
        }

        public bool IsConnected
        {
            get
            {
                if (null != DeviceURLs)
                {
                    // Any connected URL counts, whatever its channel type, so this can be true
                    // when GetPrefferedDeviceUrl returns null.
                    return DeviceURLs.Where(x => x.IsConnected).FirstOrDefault() != null;
                }

                return false;
            }
        }

        public string IPv4Add
        {
            get
            {
                DeviceUrl prefferedUrl = GetPrefferedDeviceUrl();
                if (null != prefferedUrl)
                {
                    return prefferedUrl.IPv4Address;
                }

                return null;
            }
        }

        public int HttpPort
        {
            get
            {
                DeviceUrl prefferedUrl = GetPrefferedDeviceUrl();
                if (prefferedUrl != null)
                {
                    return prefferedUrl.HttpPort;
                }
                // Without a preferred URL, the ports fall back to the configured primary defaults
                // rather than zero.
                return SettingsManager.CurrentSettings.DEVICE_HTTP_PRIMARY_PORT;
            }
        }

        public int VncPort
        {
            get
            {
                DeviceUrl prefferedUrl = GetPrefferedDeviceUrl();
                if (prefferedUrl != null)
                {
                    return prefferedUrl.VncPort;
                }
                return SettingsManager.CurrentSettings.DEVICE_VNC_PRIMARY_PORT;
            }
        }

        public string ReturnErrors { get; set; }

        public System.Windows.Visibility TileVisibility { get; set; }

        /// <summary>
        /// Gets the device bitmap from the string representation
        /// </summary>
        private static BitmapSource GetDeviceBitmap(string deviceImage)
        {
            BitmapSource bmpSource = null;
            // UNKNOWN is the factories' placeholder and is treated like empty, so no decode is
            // attempted.
            if (!String.IsNullOrWhiteSpace(deviceImage) && !UNKNOWN.Equals(deviceImage))
            {
                try
                {
                    // The chain runs Base64 text to bytes, bytes to Image, Image to a Bitmap copy,
                    // then a PNG re-encode into a BitmapSource. Bad Base64 or image data throws
                    // here. The error is logged and null is returned, and DeviceBitmap then falls
                    // back to the packaged logo.
                    using (Image img = Image.FromStream(new MemoryStream(Convert.FromBase64String(deviceImage))))
                    {
                        //Why are we using a bitmap to create a Bitmap source when the byte array stream is available
                        //CreateBitmapSourceFromBitmap is expecting a bitmap as an input. hence retaining. 
                        using (var bmp = new Bitmap(img))
                        {
                            bmpSource = CreateBitmapSourceFromBitmap(bmp);
                            // A frozen bitmap is read-only and can be used from threads other than
                            // the one that made it.
                            bmpSource.Freeze();
                        }
                    }
                }
                catch (Exception ex)
                {
                    log.Error(ex);
                }
            }
            return bmpSource;
        }

        private Views GetConfigView(System.Windows.Threading.Dispatcher dispatcher)
        {
            Views requestedViews;
            // This overload never forces a refresh and discards the status. When no XML is cached
            // and the fetch fails, the lazy ConfigView getter gets null and will try again on its
            // next read.
            GetConfigView(dispatcher, false, out requestedViews);
            return requestedViews;
        }

        internal void ResetXmlAndView()
        {
            // With ConfigXML null, the next ConfigView read or GetConfigView call fetches the XML
            // from the device again.
            ConfigXML = null;
            _configView = null;
        }

        internal HttpStatusCode GetConfigView(System.Windows.Threading.Dispatcher dispatcher, Boolean forceRefresh, out Views views)
        {
            HttpStatusCode responseCode = HttpStatusCode.OK;

            // The cases are as follows. With a view cached and no force, the cached view is
            // returned with OK. With no view but cached XML, views are rebuilt from that XML
            // without network traffic. With force, the view is cleared and the XML refetched. A
            // non-OK fetch leaves views null and returns that status.
            if ((null == _configView) || forceRefresh)
            {
                //We'll either make a new view, or get the latest XML anyways (in case user is copying configs between devices, for instance
                if (null == ConfigXML || forceRefresh)
                {
                    _configView = null;
                    // HttpGetSettings stores the XML, through OnHttpSettingsResult, only for OK
                    // with a non-blank body.
                    responseCode = HttpGetSettings(dispatcher);
                }

                //If we got the xml it'll redraw
                if (responseCode == HttpStatusCode.OK)
                {
                    // An OK status with a blank body leaves ConfigXML as it was, so the views are
                    // built from the earlier XML, or from null after a reset.
                    _configView = GetViewsFromXML(dispatcher);
                }
            }

            views = _configView;
            return responseCode;
        }

        /// <summary>
        /// Gets the XML from the device
        /// </summary>
        private HttpStatusCode HttpGetSettings(System.Windows.Threading.Dispatcher dispatcher)
        {
            string HTTPContents;
            
            foreach(var deviceUrl in DeviceURLs)
            {
                // Any listed RAPI URL, connected or not, takes this path before HTTP is tried, and
                // the status is reported as OK whatever RapiHelper returned.
                if (deviceUrl.ChannelType == UrlType.RAPI)
                {
                    String deviceSettings = RapiHelper.GetDeviceSettings();
                    OnHttpSettingsResult(HttpStatusCode.OK, deviceSettings);
                    return HttpStatusCode.OK; // we are returing here because we are unable to resolve the authorization error
                }
            }

            HttpStatusCode responseCode = HttpUtil.Get( PreferedHttpUrl + AppConsts.URL_GETSETTINGS_FULL,
                                                        null, DxuHelper.EnableProxy, out HTTPContents);
            // Repeats while the status is an authentication status and the password dialog was not
            // cancelled. Each pass tells OnAuthenticationRequested whether the credentials now
            // stored for the host count as a failure.
            passwordCancelled = false;
            while (HttpUtil.IsAuthenticationStatus(responseCode) && !passwordCancelled)
            {
                responseCode = OnAuthenticationRequested(dispatcher, HttpUtil.IsAuthenticationFailure(responseCode, HttpUtil.GetHostCredentials(PreferedHttpUrl)), out HTTPContents);
            }

            if (responseCode == HttpStatusCode.OK)
            {
                OnHttpSettingsResult(responseCode, HTTPContents);
            }
            return responseCode;
        }

        /// <summary>
        /// Gets the device image from the device
        /// </summary>
        private HttpStatusCode HttpGetDeviceImage(System.Windows.Threading.Dispatcher dispatcher)
        {
            byte[] HTTPContents;

            foreach (var deviceUrl in DeviceURLs)
            {
                if (deviceUrl.ChannelType == UrlType.RAPI)
                {
                    Byte[] deviceImage = RapiHelper.GetDeviceImage();
                    if (null == deviceImage)
                    {
                        // With no image bytes, _deviceImage keeps its old value. The DeviceImage
                        // getter therefore returns the placeholder and tries again on its next
                        // read.
                        return HttpStatusCode.NotImplemented	;   
                    }
                    OnHttpDeviceImageResult(HttpStatusCode.OK, deviceImage);
                    return HttpStatusCode.OK; // we are returing here because we are unable to resolve the authorization error
                }
            }

            HttpStatusCode responseCode = HttpUtil.GetData(PreferedHttpUrl + AppConsts.URL_DEVICE_IMAGE,
                                                        null, DxuHelper.EnableProxy, out HTTPContents);

            // Only a non-null body on OK is stored. OnHttpDeviceImageResult also rejects a
            // zero-length array.
            if (responseCode == HttpStatusCode.OK && null != HTTPContents)
            {
                OnHttpDeviceImageResult(responseCode, HTTPContents);
            }

            return responseCode;
        }

        public static BitmapSource CreateBitmapSourceFromBitmap(Image bitmap)
        {
            if (bitmap == null)
                return null;

            try
            {
                using (var memory = new MemoryStream())
                {
                    // Save leaves the stream position at the end, and the decoder reads from the
                    // current position, so the rewind is needed.
                    bitmap.Save(memory, ImageFormat.Png);
                    memory.Seek(0, SeekOrigin.Begin);

                    return CreateBitmapSourceFromBitmap(memory);
                }
            }
            catch (Exception)
            {
                // Any encode or decode failure, including a multi-frame result rejected by
                // Frames.Single, yields null rather than an exception.
                return null;
            }
        }

        private static BitmapSource CreateBitmapSourceFromBitmap(Stream stream)
        {
            // BitmapDecoder.DecodePixels throws an exception if its base stream is closed afterwards.
            // Therefore I'm copying the Stream content into a WriteableBitmap which can live on later on.
            BitmapSource res = new WriteableBitmap(BitmapDecoder.Create(stream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad).Frames.Single());
            res.Freeze();
            return res;
        }

        private HttpStatusCode OnAuthenticationRequested(System.Windows.Threading.Dispatcher dispatcher, bool IsFailed, out String strResponse)
        {
            bool bUseProxy = DxuHelper.EnableProxy;
            HttpStatusCode iError = HttpStatusCode.Unauthorized;
            strResponse = null;

            // When the caller reports the stored credentials as failed, no request is made and the
            // default status value (numeric 0) is returned.
            if (!IsFailed)
            {
                // Credentials stored for this device's serial number are tried first without
                // prompting. If none exist, iError stays Unauthorized, which sends control to the
                // dialog.
                String strCredentials = HttpUtil.GetCredentials(SerialNumber);
                if (!String.IsNullOrWhiteSpace(strCredentials))
                {
                    HttpUtil.SetHostCredentials(PreferedHttpUrl, strCredentials);
                    iError = HttpUtil.Get(PreferedHttpUrl + AppConsts.URL_GETSETTINGS_FULL, null, bUseProxy, out strResponse);
                }

                if (HttpUtil.IsAuthenticationStatus(iError))
                {
                    // The dialog can also set passwordCancelled, which ends the retry loop in
                    // HttpGetSettings.
                    if (AuthenticationDialog(PreferedHttpUrl, dispatcher, IsFailed))
                    {
                        // One retry after the dialog is accepted. On cancel, iError keeps the
                        // status of the last request, and the caller's loop ends.
                        iError = HttpUtil.Get(PreferedHttpUrl + AppConsts.URL_GETSETTINGS_FULL, null, bUseProxy, out strResponse);
                    }
                }

                return iError;
            }

            return default(HttpStatusCode);
        }

        /// <summary>
        /// Show the user the No Access page to go back
        /// </summary>
        private void OnPasswordDialogCancelled()
        {
            // Inside the configurations page, the app navigates back two entries. In the desktop
            // view, the tiles are disabled instead. Any other page is left alone.
            if (WpfUtility.MainWindow.DxuNavigationFrame.Content != null && WpfUtility.MainWindow.DxuNavigationFrame.Content is DeviceConfigurationsView)
            {
                WpfUtility.NavigateBack();
                WpfUtility.NavigateBack();
            }//disable the tiles in desktop view if the user cancels the password dialog
            else if (WpfUtility.MainWindow.DxuNavigationFrame.Content != null && WpfUtility.MainWindow.DxuNavigationFrame.Content is DesktopConfigurationUtilityView)
            {
                (WpfUtility.MainWindow.DxuNavigationFrame.Content as DesktopConfigurationUtilityView).DisableTiles();
            }
        }

        private void OnHttpSettingsResult(HttpStatusCode ResponseCode, String HttpContents)
        {
            if (ResponseCode == HttpStatusCode.OK && !String.IsNullOrWhiteSpace(HttpContents))
            {
                // The cached view is dropped before the new XML is stored, so GetConfigView
                // rebuilds views from this XML.
                ConfigView = null;
                ConfigXML = HttpContents;
            }
        }
        private void OnHttpDeviceImageResult(HttpStatusCode ResponseCode, byte[] HttpContents)
        {
            if (ResponseCode == HttpStatusCode.OK && null != HttpContents && HttpContents.Length > 0)
            {
                // The field is written directly, not through the setter. No PropertyChanged is
                // raised, and any already decoded DeviceBitmap stays cached.
                _deviceImage = Convert.ToBase64String(HttpContents);
            }
        }

        /// <summary>
        /// Synchronized on a static method locks on the DeviceInfo type, so this method and
        /// getInstance never run at the same time.
        /// </summary>
        [MethodImplAttribute(MethodImplOptions.Synchronized)]
        public static DeviceInfo loadFromFile(string xml)
        {
            try
            {
                DxuSchema schema;
                Dictionary<String, String> info = UIEngine.getDeviceInfo(xml, out schema);
                // The initializer runs in the order written, so core must be assigned before the
                // Model, OperatingSystem and Firmware setters. ConfigXML holds the file's XML, so
                // ConfigView is built from it without contacting a device. Every text starts as
                // UNKNOWN, and those placeholders remain when the info dictionary is null.
                DeviceInfo di = new DeviceInfo
                {
                    core = new DeviceInfoCore(),
                    ConfigXML = xml,
                    DeviceImage = UNKNOWN,
                    Model = UNKNOWN,
                    WifiDescription = UNKNOWN,
                    ScannerDescription = UNKNOWN,
                    KeyboardDescription = UNKNOWN,
                    OperatingSystem = UNKNOWN,
                    Firmware = UNKNOWN,
                    SerialNumber = UNKNOWN,
                    BatteryChemistry = UNKNOWN,
                    BatteryCharge = UNKNOWN,
                    SDKVersion = UNKNOWN,
                    Schema = schema,
                };
                if (info != null)
                {
                    // GetInfoVal returns UNKNOWN for missing keys, so absent entries keep the
                    // placeholder.
                    di.DeviceImage = GetInfoVal(info, "DEVICE_IMAGE");
                    di.Model = GetInfoVal(info, "MODEL");
                    di.WifiDescription = GetInfoVal(info, "WIFI");
                    di.ScannerDescription = GetScannerText(GetInfoVal(info, "BARCODE_SCANNER"));
                    di.KeyboardDescription = GetInfoVal(info, "KEYBOARD");
                    di.OperatingSystem = GetInfoVal(info, "OS");
                    di.Firmware = GetInfoVal(info, "FIRMWARE");
                    di.SerialNumber = GetInfoVal(info, "SERIAL_NUMBER");
                    di.BatteryChemistry = GetInfoVal(info, "BATTERY_CHEMESTRY");
                    di.BatteryCharge = GetInfoVal(info, "BATTERY_CHARGE");
                    di.SDKVersion = "Version " + GetInfoVal(info, "SDK");
                    // Only "V1" and "V2" set version; any other value leaves the default.
                    switch(info["version"])
                    {
                        case "V1":
                            di.version = UI_Engine.schema.V1;
                            break;
                        case "V2":
                            di.version = UI_Engine.schema.V2;
                            break;
                    }
                }

                // Shared static state: the most recently built device's core replaces the previous
                // one.
                DxuHelper.DevInfo = di.core;

                return di;
            }
            catch (Exception ex)
            {
                log.Error(ex);
            }

            return null;
        }

        [MethodImplAttribute(MethodImplOptions.Synchronized)]
        public static DeviceInfo getInstance(string xml, Dxu.Model.DeviceUrl deviceUrl)
        {
            try
            {
                DxuSchema schema;
                Dictionary<String, String> info = UIEngine.getDeviceInfo(xml, out schema);

                DeviceInfo di = new DeviceInfo
                {
                    core = new DeviceInfoCore(),
                    ConfigXML = null,
                    DeviceImage = UNKNOWN,
                    Model = UNKNOWN,
                    WifiDescription = UNKNOWN,
                    ScannerDescription = UNKNOWN,
                    KeyboardDescription = UNKNOWN,
                    OperatingSystem = UNKNOWN,
                    Firmware = UNKNOWN,
                    SerialNumber = UNKNOWN,
                    BatteryChemistry = UNKNOWN,
                    BatteryCharge = UNKNOWN,
                    SDKVersion = UNKNOWN,
                    Schema = schema,
                };
                di.IsManuallyAdded = deviceUrl.IsManuallyAdded;
                // The URL is registered before the info is parsed, so the preferred URL exists for
                // later fetches. The notifications raised here reach no handlers yet.
                di.AddOrUpdateDeviceUrl(deviceUrl);
                if (info != null)
                {
                    di.DeviceImage = GetInfoVal(info, "DEVICE_IMAGE");
                    di.Model = GetInfoVal(info, "MODEL");
                    di.WifiDescription = GetInfoVal(info, "WIFI");
                    di.ScannerDescription = GetScannerText(GetInfoVal(info, "BARCODE_SCANNER"));
                    di.KeyboardDescription = GetInfoVal(info, "KEYBOARD");
                    di.OperatingSystem = GetInfoVal(info, "OS");
                    di.Firmware = GetInfoVal(info, "FIRMWARE");
                    di.SerialNumber = GetInfoVal(info, "SERIAL_NUMBER");
                    di.BatteryChemistry = GetInfoVal(info, "BATTERY_CHEMESTRY");
                    di.BatteryCharge = GetInfoVal(info, "BATTERY_CHARGE");
                    di.SDKVersion = "Version " + GetInfoVal(info, "SDK");
                    // The version comes from the parsed schema rather than from an info entry.
                    di.version = schema.version;
                }

                DxuHelper.DevInfo = di.core;

                return di;
            }
            catch (Exception ex)
            {
                log.Error(ex);
            }
            return null;
        }
        private static string GetScannerText(string originalText)
        {
            if(!String.IsNullOrWhiteSpace(originalText))
            {
                // The case-folded word checks run first, so "Two-dimensional" gives "2D", and text
                // containing both words gives "1D". Exact "1D", "2D" or "RFID" pass through
                // unchanged, and anything else becomes UNKNOWN.
                if (originalText.ToLower().Contains("one")) return "1D";
                if (originalText.ToLower().Contains("two")) return "2D";
                if (originalText.Equals("1D") || originalText.Equals("2D") || originalText.Equals("RFID")) return originalText;
            }
            return UNKNOWN;
        }

        private static string GetInfoVal(Dictionary<String, String> info, string key)
        {
            // For key "MODEL", "deviceInfo:MODEL" is read first. If that is absent, or holds the
            // text "Unknown", the result of "deviceInfo.MODEL" is returned instead.
            string result = GetValueFromKey(info, PREFV1 + key);
            if (String.Equals(UNKNOWN, result))
            {
                return GetValueFromKey(info, PREFV2 + key);
            }
            else
            {
                return result;
            }
        }

        private static string GetValueFromKey(Dictionary<string, string> info, string key)
        {
            // A missing key returns the UNKNOWN sentinel, which GetInfoVal treats as absence when
            // choosing the fallback prefix.
            if (info.ContainsKey(key))
            {
                return info[key];
            }

            return UNKNOWN;
        }

        public bool MarkDisconnectedIfOnWifi()
        {
            DeviceUrl prefferedUrl = GetPrefferedDeviceUrl();

            // Acts only when WIFI is the preferred channel, which means no ADB or USB URL is
            // connected. It raises no notifications itself, and the return value tells the caller
            // whether anything changed.
            if (null != prefferedUrl && prefferedUrl.ChannelType == UrlType.WIFI)
            {
                prefferedUrl.IsConnected = false;
                return true;
            }

            return false;
        }


        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(string propertyName)
        {
            // With no subscribers, nothing happens.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }


        /// <summary>
        /// Set to true when the password dialog is cancelled, and reset at the start of
        /// HttpGetSettings. Its value ends that method's authentication retry loop.
        /// </summary>
        private bool passwordCancelled;

        private bool AuthenticationDialog(string host, System.Windows.Threading.Dispatcher dispatcher, bool IsFailed)
        {
            bool success = false;

            // Unowned, so the UI thread can take it while the dialog is open.
            Mutex mtx = new Mutex(false);

            // Captured by the closure and reassigned inside it, so the check after the call can
            // tell whether the dialog ran on another thread.
            Thread callingThread = Thread.CurrentThread;
            Action sendAction = () =>
            {
                bool shouldRelease = false;
                try
                {
                    // True when the action runs on the dispatcher's thread. It takes the mutex,
                    // waiting up to one second, and releases it only if that wait succeeded.
                    if (callingThread != Thread.CurrentThread)
                    {
                        shouldRelease = mtx.WaitOne(1000);
                        callingThread = Thread.CurrentThread;
                    }
                }
                catch (Exception e)
                {
                    log.Error(e);
                }
                DevicePassword devicePassword = new DevicePassword(SerialNumber, IsFailed);
                // ShowDialog returns a nullable bool, and Value reads it directly.
                if (devicePassword.ShowDialog().Value)
                {
                    // Stores the entered credential for the host, so the retry in
                    // OnAuthenticationRequested sends it.
                    HttpUtil.SetHostCredentials(host, devicePassword.Credential);
                    success = true;
                }
                else
                {
                    //Cancelled
                    passwordCancelled = true;
                    OnPasswordDialogCancelled();
                }
                if (shouldRelease)
                {
                    mtx.ReleaseMutex();
                }
            };

            // With no dispatcher, the dialog is shown on the current thread and the mutex is never
            // touched.
            if (dispatcher == null)
            {
                sendAction();
            }
            else
            {
                // Invoke waits for the dialog's answer.
                dispatcher.Invoke(sendAction);
            }

            // True only if the action ran on another thread. Invoke has returned by then, so the
            // action has already released any mutex it took, and this wait acquires it.
            if (callingThread != Thread.CurrentThread)
            {
                mtx.WaitOne(-1, true);
            }

            // The result is set inside the closure: true only when the dialog was accepted.
            return success;
        }

        private Views GetViewsFromXML(System.Windows.Threading.Dispatcher dispatcher)
        {
            return UIEngine.getViewsFromXML(ConfigXML, dispatcher);
        }
    }
}
