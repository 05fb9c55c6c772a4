/*
 * Starts the program either as a WPF desktop application or, when any command-line argument is
 * given, as a console tool that pushes a configuration file or a deploy manifest to devices. Main
 * configures log4net once. With no arguments it takes a named system mutex so that only one GUI
 * instance runs, shows a splash screen and runs the App; otherwise it attaches to the parent
 * console and runs headlessMain. Both paths load whitelisted plugin assemblies and start discovery
 * from several sources: WMI USB watchers, RAPI events, network address changes and a UDP listener
 * and broadcast. The headless path shares static fields between the argument parser, WaitForDevice
 * and the DeviceListManager event handlers: the parsed values, the wait handle, the awaited URL
 * and the matched device.
 */
using DevExpress.Xpf.Core;
using Dxu.Code;
using Dxu.Model;
using Dxu.Utility;
using log4net;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Management;
using System.Net;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Threading;
using System.Linq;

using DXU_SDK;
using DXUBase.Model;

namespace Dxu
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {

        #region (HeadlessMode) Class members
        
        /// <summary>
        /// Passed to AttachConsole to attach to the console of the process that launched this one,
        /// so headless Console output appears in that shell.
        /// </summary>
        const int ATTACH_PARENT_PROCESS = -1;
        
        /// <summary>
        /// Printed as-is when the first argument is -help.
        /// </summary>
        private static string helpstring = "\nUsage:\nApplies config file to any found USB connected devices\nDXU -put <filename.cfg>\nApplies config file to Specific IP address\nDXU -put <filename.cfg> -ip <ipaddress>\nTo output to log file, add optional paramter:\n-log <logfilename>";
        /// <summary>
        /// Window handle of an already running instance, looked up by title when a second GUI
        /// instance starts. It stays IntPtr.Zero when no such window is found.
        /// </summary>
        private static IntPtr dxuWindowHandle = IntPtr.Zero;
        /// <summary>
        /// Messages that CheckArgs hands back. Only the first failing check is reported; logError
        /// is the last fallback when even console logging throws.
        /// </summary>
        private static string ipError = "Invalid IP Address.";
        private static string portError = "Invalid port number.";
        private static string manError = "Invalid manifest file.";
        private static string configError = "Invalid configuration file.";
        private static string logError = "Invalid log file.";
        private static string serviceError = "Invalid service file.";
        /// <summary>
        /// Shared by both WMI watcher setups. Each setup overwrites it, so after
        /// InitializeDiscoveryManager it refers to whichever watcher was created last, the deletion
        /// watcher.
        /// </summary>
        private static ManagementEventWatcher eventWatcher = null;
        /// <summary>
        /// Values parsed from flag/value pairs in headlessMain. Each stays empty when its flag is
        /// absent. WaitForDevice, PrintLogFile and Deploy_OnDeviceNotFound read them later as
        /// static state.
        /// </summary>
        private static string filename = "";
        private static string ipaddress = "";
        private static string logfile = "";
        private static string manfile = "";
        private static string portStr = "";
        private static string svcPortStr = "";

        #endregion

        private static readonly ILog log = LogManager.GetLogger(typeof(App));
        /// <summary>
        /// Set only at the end of a successful ConfigureLog4NLogger, so the second call from
        /// Application_Startup after Main's call does nothing.
        /// </summary>
        private static bool log4nConfigured = false;

        #region ADB Event Handling Class Members

        /// <summary>
        /// Each handler checks whether its thread is alive before spawning a new one. Each worker
        /// compares Thread.CurrentThread with its field to know it is still the current worker. The
        /// insertion and RAPI workers clear the field in their finally block.
        /// </summary>
        private Thread UsbInsertionAdbThread;
        private Thread UsbRemovalAdbThread;
        private Thread UsbInsertionRapiThread;
        private Thread UsbRemovalRapiThread;

        #endregion
        #region static members for deploying
        /// <summary>
        /// Named mutex owned by the GUI instance from checkForOtherInstances until ReleaseMutex
        /// releases and disposes it.
        /// </summary>
        private static Mutex dxuMutex;
        /// <summary>
        /// Auto-reset handle created lazily by WaitForDevice. Both deploy event handlers set it,
        /// and WaitForDevice blocks on it for up to 60 s.
        /// </summary>
        private static EventWaitHandle eventDeviceAdded;
        /// <summary>
        /// The device whose URLs contain waitedDeviceUrl. It stays null if no match arrives before
        /// the wait ends or when discovery reports not found; headlessMain judges the outcome from
        /// this field.
        /// </summary>
        private static DeviceInfo deviceAddedInfo;
        /// <summary>
        /// URL built from the -ip and -port arguments. Deploy_OnDeviceAdded matches added devices
        /// against it with DeviceURLs.Contains.
        /// </summary>
        private static DeviceUrl waitedDeviceUrl;
        #endregion


        #region Constructors/Destructors

        public App()
        {
            // InitializeComponent loads the resources and event wiring declared in App.xaml. A
            // failure is not rethrown: it is queued on the dispatcher to be shown and logged,
            // which happens only once the dispatcher processes its queue, as it does after Run
            // starts.
            try
            {
                InitializeComponent();
            }
            catch (Exception ex)
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    MessageBox.Show(ex.Message, ex.StackTrace);
                    log.Error(ex);
                }));
            }
        }

        #endregion


        #region DllImports

        /// <summary>
        /// Win32 console attach used at the start of headlessMain, because a WPF application has no
        /// console of its own.
        /// </summary>
        [DllImport("kernel32.dll")]
        static extern bool AttachConsole(int dwProcessId);

        #endregion

        /// <summary>
        /// The entry point of our thingumajigger
        /// </summary>
        [STAThread]
        public static int Main(string[] args)
        {
            // The finally block writes the shutdown marker on every return, from both the GUI and
            // the headless paths.
            try
            {
                // Logging must be set up before the first log call; the synchronized, flag-guarded
                // method makes the later call from Application_Startup a no-op.
                ConfigureLog4NLogger();
                log.Info(">>> STARTUP <<<");
                App app = null;
                // Any argument at all selects headless mode, even an unknown flag; only an empty
                // argument list starts the GUI.
                if (args.Length == 0)
                {
                    try
                    {
                        // A false result means another process already holds the mutex. The method
                        // then falls through to return 0 without creating a window.
                        if (checkForOtherInstances())
                        {
                            // Show(true, false) closes the splash automatically and does not keep
                            // it topmost. Close then fades it out over one second while the App is
                            // constructed.
                            SplashScreen splashScreen = new SplashScreen("Images/DXU-Reduced-SplashScreen.jpg");
                            splashScreen.Show(true, false);
                            splashScreen.Close(TimeSpan.FromSeconds(1));
                            // Run blocks until the application shuts down, and its exit code
                            // becomes the process exit code.
                            app = new App();
                            return app.Run();
                        }
                    }
                    catch (Exception e)
                    {
                        log.Error(e);
                        if (app != null)
                        {
                            app.Dispatcher.BeginInvoke(new Action(() =>
                            {

                                MessageBox.Show("An unexpected Error has occurred.\nDXU will close.", e.Message);
                                WpfUtility.MainWindow.Close();

                            }));
                        }
                    }
                    // Reached when another instance is running or when startup threw, so both
                    // cases also exit with 0.
                    return 0;
                }
                else
                {
                    return headlessMain(args);
                }
            }
            finally
            {
                log.Info(">>> SHUTDOWN <<<");
            }
        }

        /// <summary>
        /// Returns 0 on success and -1 on bad arguments or failed communication. After parsing, it
        /// picks one mode in this order. With -man, -port and -ip all set, it deploys a manifest to
        /// one device. With -ip, it applies the -put config to one device. Otherwise it applies the
        /// -put config to every device found by discovery.
        /// </summary>
        private static int headlessMain(string[] args)
        {
            // Without this, Console.Write output from the headless run would go nowhere.
            AttachConsole(ATTACH_PARENT_PROCESS);
            // The App is constructed but never run, so no window is shown.
            App app = new App();
            // Discovery adds devices in the background, and deviceList.Count is polled below to
            // see how many have been found.
            DeviceListManager deviceList = new DeviceListManager();
            app.LoadPlugins();
            // Starts the same discovery sources as the GUI, so USB, RAPI and network devices
            // populate the device list while this method waits.
            app.InitializeDiscoveryManager();

            //tracks the time taken for enumeration
            int tracker = 0;

            // -help is recognized only as the first argument. Main guarantees at least one
            // argument here.
            if ("-help".Equals(args[0]))
            {
                Console.Write(helpstring);
                return 0;
            }

            // Arguments are read only when their count is even. With an odd count every field
            // stays empty, CheckArgs passes, and the run ends at "Required argument missing" with
            // -1.
            if (args.Length != 0 && args.Length % 2 == 0)
            {
                for (int i = 0; i + 1 < args.Length; i++)
                {
                    switch (args[i])
                    {
                        case "-ip":
                            {
                                if (args.Length > i + 1)
                                {
                                    ipaddress = args[i + 1];
                                }
                                break;
                            }
                        case "-put":
                            {
                                if (args.Length > i + 1)
                                {
                                    filename = args[i + 1];
                                }
                                break;
                            }
                        case "-log":
                            {
                                if (args.Length > i + 1)
                                {
                                    logfile = args[i + 1];
                                }
                                break;
                            }
                        case "-man":
                            {
                                if (args.Length > i + 1)
                                {
                                    manfile = args[i + 1];
                                }
                                break;
                            }
                        case "-port":
                            {
                                if (args.Length > i + 1)
                                {
                                    portStr = args[i + 1];
                                }
                                break;
                            }
                        // This flag stores the service port and ends the run with 0 at once. It is
                        // handled before CheckArgs runs and before any later flags are read.
                        case "-set-service-port":
                            {
                                if (args.Length > i + 1)
                                {
                                    svcPortStr = args[i+1];
                                    SetServicePort(args[i + 1]);
                                }
                                return 0;
                            }
                        default:
                            break;
                    }
                }
            }

            string msg;
            // Every non-blank argument is validated before any device work starts; on failure the
            // reason is printed and the exit code is -1.
            if (!CheckArgs(ipaddress, filename, manfile, portStr, svcPortStr, out msg))
            {
                Console.WriteLine(msg);
                return -1;
            }
            else if (!string.IsNullOrWhiteSpace(ipaddress))
            {
                // Re-parsing rewrites the address in canonical form for the URL comparison and the
                // log; for example "0:0:0:0:0:0:0:1" becomes "::1".
                IPAddress address;
                if (!IPAddress.TryParse(ipaddress, out address))
                {
                    return -1;
                }
                ipaddress = address.ToString();
            }

            // Manifest mode needs all three of -man, -port and -ip; any -put file is ignored in
            // this mode. With one of the three missing, the run falls through to the config modes.
            if (!string.IsNullOrWhiteSpace(manfile) && !string.IsNullOrWhiteSpace(portStr) && !string.IsNullOrWhiteSpace(ipaddress))
            {
                // Blocks for up to 60 s until the device at ipaddress is added, or until discovery
                // reports it not found.
                WaitForDevice();
                // When no device matched, nothing is deployed and nothing is logged, yet the
                // method still returns 0.
                if (deviceAddedInfo != null)
                {
                    OSType type = OSType.NONE;
                    // The OS type is Windows when the device OS name contains "windows" in any case,
                    // and NONE otherwise.
                    if (deviceAddedInfo.OperatingSystem.IndexOf("windows", StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        type = OSType.Windows;
                    }
                    // The shared DxuHelper.DevInfo points at the found device only for the
                    // manifest call and is restored straight after, while no discovery thread
                    // swaps it.
                    lock (DeviceListManager.DevInfoLock)
                    {
                        var oldDevInfo = DxuHelper.DevInfo;
                        DxuHelper.DevInfo = deviceAddedInfo.core;
                        deviceAddedInfo.ReturnErrors = Dxu.Utility.HttpUtil.ApplyDeployManifest(deviceAddedInfo.PreferedHttpUrl, type, deviceAddedInfo.version, deviceAddedInfo.Firmware, manfile);
                        DxuHelper.DevInfo = oldDevInfo;
                    }
                    // A log line is written only when -log was given.
                    if (!string.IsNullOrWhiteSpace(logfile))
                    {
                        PrintLogFile(logfile, new DeviceInfo[] { deviceAddedInfo }, manfile);
                    }
                }

                return 0;
            }


            // Both remaining modes need a config file. A missing one is reported through
            // PrintLogFileError, which falls back to the console when no -log file was given.
            if(string.IsNullOrWhiteSpace(filename))
            {
                PrintLogFileError(logfile, "Required argument missing", BuildCommandString(args));
                return -1;
            }

            // load and format config file xml as if were responded by Device (convert encoding, remove doc definition, xsi namespace refs)
            string xml = Dxu.Utility.StringUtil.LoadAndTrimXml(filename);

            // Single-address mode: the config goes only to the device discovered at -ip.
            if (!string.IsNullOrWhiteSpace(ipaddress))
            {
                string rslt = null;
                // When no device matched, code keeps its default of 0 and rslt stays null, so the
                // error below reads "0: Could not communicate with device".
                HttpStatusCode code = default(HttpStatusCode);
                WaitForDevice();
                // DeviceURL receives the bare address here. The ApplyConfig call itself uses the
                // matched device's preferred HTTP URL.
                DxuHelper.DeviceURL = ipaddress;
                if (deviceAddedInfo != null)
                {
                    code = Dxu.Utility.HttpUtil.ApplyConfig(deviceAddedInfo.PreferedHttpUrl, null, deviceAddedInfo.version, xml, out rslt);
                }
                // A null response is treated as a failure, both when no device was found and when
                // ApplyConfig yields no result text.
                if (rslt == null)
                {
                    PrintLogFileError(logfile, code.ToString() + ": Could not communicate with device", BuildCommandString(args));
                    return -1;
                }
                else
                {
                    if (!string.IsNullOrWhiteSpace(logfile))
                    {
                        // The device's reply is stored on the device so that PrintLogFile can
                        // decide success from it.
                        deviceAddedInfo.ReturnErrors = rslt;
                        PrintLogFile(logfile, new DeviceInfo[] { deviceAddedInfo }, filename);
                        // The 500 ms pause gives the log file write time to finish before the
                        // method returns.
                        System.Threading.Thread.Sleep(500); //Delay to avoid IO issues
                    }
                }
                return 0;
            }

            // Broadcast mode: polls every 250 ms until the first device appears or 10,000 ms pass,
            // which is at most 40 polls.
            while (deviceList.Count == 0 && tracker < 10000)
            {
                Thread.Sleep(250);
                tracker += 250;
            }

            if (deviceList.Count == 0)
            {
                Console.WriteLine("Could not find any connected devices. Nothing done.");
                return -1;
            }
            else
            {
                // Waits for the list to settle. tracker restarts at 0 whenever the count grows, so
                // the loop ends only after 1,000 ms (four polls) with no new device. A shrinking
                // count does not restart it.
                int oldCount = deviceList.Count;
                tracker = 0;
                while (tracker < 1000)
                {
                    Thread.Sleep(250);
                    tracker += 250;
                    if (oldCount < deviceList.Count)
                    {
                        oldCount = deviceList.Count;
                        tracker = 0;
                    }
                }
                // The array is read once after settling; devices added after this point are not
                // configured.
                DeviceInfo[] devList = DeviceListManager.DeviceList;

                string hErrors;

                // Each device is configured in turn with the same XML. A failure on one device
                // does not stop the rest; its reply is kept for the log.
                foreach (DeviceInfo device in devList)
                {
                    DxuHelper.DeviceURL = device.PreferedHttpUrl;
                    Dxu.Utility.HttpUtil.ApplyConfig(DxuHelper.DeviceURL, null, device.version, xml, out hErrors);
                    device.ReturnErrors = hErrors;
                }
                // One log line is written per device, judged from its stored reply.
                if (!string.IsNullOrWhiteSpace(logfile))
                {
                    PrintLogFile(logfile, devList, filename);
                }
                return 0;
            }
        }

        #region Deploy_Methods

        /// <summary>
        /// Subscribes to the device events, starts discovery of the single device given by
        /// ipaddress and portStr on its own thread, then blocks the caller until a handler sets the
        /// event or 60 s pass.
        /// </summary>
        private static void WaitForDevice()
        {
            // port stays 0 when -port is blank or not a number. portIsValid records which case
            // applies and is passed, negated, to the discovery arguments.
            int port = 0;
            bool portIsValid = int.TryParse(portStr, out port);

            // The handle is created once. Because it is auto-reset, one Set releases exactly one
            // WaitOne.
            if (eventDeviceAdded == null)
            {
                eventDeviceAdded = new EventWaitHandle(false, EventResetMode.AutoReset);
            }
            // headlessMain reaches this method at most once per run, because the manifest branch
            // returns first, so each handler is added only once.
            DeviceListManager.OnDeviceAdded += new DeviceListManager.DeviceInfoHandler(Deploy_OnDeviceAdded);
            DeviceListManager.OnDeviceNotFound += Deploy_OnDeviceNotFound;
            //if this device is in alive, wait for it to come online
            waitedDeviceUrl = new DeviceUrl { ChannelType = UrlType.WIFI, IPv4Address = ipaddress, HttpPort = port, VncPort = SettingsManager.CurrentSettings.DEVICE_VNC_PRIMARY_PORT, IsConnected = false };
            // The URL for this lookup, set just above, is a not-yet-connected WIFI URL with the
            // typed address, the parsed port and the VNC port from settings. Discovery runs on a
            // separate thread so that the wait can begin at once. If a handler fires before
            // WaitOne is reached, the auto-reset handle stays signaled, and the wait returns
            // immediately.
            new Thread(DiscoveryManager.InvokeDiscoveryCallback).Start(new DiscoveryEventArgs(waitedDeviceUrl, !portIsValid, false, null));
            // The result of the wait is not used; callers check deviceAddedInfo instead, which is
            // still null after a timeout.
            eventDeviceAdded.WaitOne(60000);//wait until it is online
        }

        private static void Deploy_OnDeviceAdded(object sender, DeviceInfo device)
        {
            // Only the device found at the URL WaitForDevice asked for is recorded; others that
            // discovery adds meanwhile are passed over. The handler is then detached.
            if (!device.DeviceURLs.Contains(waitedDeviceUrl))
            {
                return;
            }
            DeviceListManager.OnDeviceAdded -= Deploy_OnDeviceAdded;
            // The device is stored before Set, so the thread woken by Set already sees it.
            deviceAddedInfo = device;
            if (eventDeviceAdded != null)
            {
                eventDeviceAdded.Set();
            }
        }

        /// <summary>
        /// Leaves deviceAddedInfo null, so headlessMain handles this like a timeout without waiting
        /// the full 60 s.
        /// </summary>
        private static void Deploy_OnDeviceNotFound(object sender, DeviceInfo device)
        {
            if (eventDeviceAdded != null)
            {
                // The handle is set first, so the waiting thread wakes at once instead of sitting out
                // the full 60 s.
                eventDeviceAdded.Set();//so waiting for device wont time out
            }
            // The message holds the device text, or "IP: x, Port: y" when no device object was
            // passed. It is logged: thrown on this discovery thread it would end the process before
            // the waiting thread reports the failure and returns -1.
            log.Error(new FileNotFoundException(device == null ? "IP: " + ipaddress + ", Port: " + portStr : device.ToString()));
        }

        #endregion
        #region Helper_Methods

        /// <summary>
        /// Each check applies only to a non-blank value, and the first failure wins, in the order
        /// address, config file, manifest, port, service port. Example: "-ip abc -port x" reports
        /// only ipError.
        /// </summary>
        private static bool CheckArgs(string ip, string configFile, string manFile, string port, string servicePort, out string msg)
        {
            IPAddress address;
            if (!string.IsNullOrWhiteSpace(ip) && (!IPAddress.TryParse(ip, out address)))
            {
                msg = ipError;
                return false;
            }
            if (!string.IsNullOrWhiteSpace(configFile) && (!File.Exists(configFile)))
            {
                msg = configError;
                return false;
            }
            // A manifest counts as valid when StringUtil.FindDeployFile resolves it to a non-blank
            // path.
            if (!string.IsNullOrWhiteSpace(manFile) && (string.IsNullOrWhiteSpace(StringUtil.FindDeployFile(manFile))))
            {
                msg = manError;
                return false;
            }
            int number;
            // The value only has to parse as an Int32, so any integer, "70000" included, passes
            // this check.
            if (!string.IsNullOrWhiteSpace(port) && !int.TryParse(port, out number))
            {
                msg = portError;
                return false;
            }
            if (!string.IsNullOrWhiteSpace(servicePort) && !int.TryParse(servicePort, out number))
            {
                msg = serviceError;
                return false;
            }
            // msg is always assigned, because it is an out parameter; on success it is empty.
            msg = "";
            return true;
        }

        /// <summary>
        /// Appends one tab-separated line per device: time, model, serial number, success flag and
        /// config file, plus a sixth column with the device's reply when one exists. Any failure
        /// falls back to a shorter line on the console.
        /// </summary>
        private static void PrintLogFile(string filename, DeviceInfo[] devices, string configFile)
        {
            // One timestamp is taken for all lines written by this call.
            DateTime time = DateTime.Now;
            try
            {
                // Append mode adds to an existing file and creates it when it is absent. A blank
                // or invalid name throws, and the catch below handles it.
                using (StreamWriter file = new StreamWriter(filename, true))
                {
                    foreach (DeviceInfo device in devices)
                    {
                        bool success = false;
                        // Success means the reply lacks the exact lowercase text "error". If
                        // ReturnErrors is null, Contains throws and the console fallback runs
                        // instead.
                        if (!device.ReturnErrors.Contains("error"))
                        {
                            success = true;
                        }
                        if (!string.IsNullOrWhiteSpace(ipaddress))
                        {
                            configFile = configFile + " " + ipaddress;
                        }
                        // The reply is turned into an error string by UIEngine, and its newlines
                        // become spaces so that each device stays on one log line.
                        if (!string.IsNullOrWhiteSpace(device.ReturnErrors))
                        {
                           
                            file.Write("{0}\t{1}\t{2}\t{3}\t{4}\t{5}\n", time.ToString(), device.Model, device.SerialNumber, success, configFile, "Device Returned: " + UI_Engine.UIEngine.GetErrorString(device.ReturnErrors).Replace("\n", " "));
                        }
                        else
                        {
                            file.Write("{0}\t{1}\t{2}\t{3}\t{4}\n", time.ToString(), device.Model, device.SerialNumber, success, configFile);
                        }
                    }
                }
            }
            catch
            {
                try
                {
                    // Console fallback with time, False and the config name. It prints False even
                    // when the device succeeded, because only the file write failed.
                    Console.WriteLine("{0}\t{1}\t{2}\n", time.ToString(), false, configFile);
                }
                catch
                {
                    // Reached only if the console write itself throws.
                    Console.WriteLine(logError);
                }
            }
        }

        /// <summary>
        /// Appends a single failure line: time, False, the error text and the command line. A blank
        /// log name makes StreamWriter throw, so headless runs without -log report the error on the
        /// console.
        /// </summary>
        private static void PrintLogFileError(string filename, string errStr, string command)
        {
            DateTime time = DateTime.Now;
            try
            {
                // Opened in append mode, so earlier runs' lines are kept.
                using (StreamWriter file = new StreamWriter(filename, true))
                {
                    file.Write("{0}\t{1}\t{2}\t{3}\n", time.ToString(), false, errStr, command);
                }
            }
            catch
            {
                try
                {
                    Console.WriteLine("{0}\t{1}\t{2}\t{3}\n", time.ToString(), false, errStr, command);
                }
                catch
                {
                    Console.WriteLine(logError);
                }
            }
        }

        /// <summary>
        /// Rebuilds the command line for error logs. Every argument is followed by a space, so
        /// {"-put","a.cfg"} gives "-put a.cfg ".
        /// </summary>
        private static string BuildCommandString(string[] args)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < args.Length; i++)
            {
                sb.Append(args[i] + " ");
            }
            return sb.ToString();
        }

        #endregion

        /// <summary>
        /// Before this application starts, initialize the Log4Net logging system.
        /// Called when the application STARTS UP
        /// </summary>
        /// <param name="sender">the source of the event</param>
        /// <param name="e">event args</param>
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // Already done by Main in the normal start, so this call returns at once on the flag.
            ConfigureLog4NLogger();
            // Routes exceptions thrown on the UI thread to the handler that logs them and closes
            // the main window.
            DispatcherUnhandledException += App_DispatcherUnhandledException;
            // Runs before the background loading thread starts, so the culture is set on the UI
            // thread before windows build their text.
            SetLanguageAndTheme();

            // on another thread log a message to the log4net appender
            new Thread(OnApplicationStarted) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Synchronized on a static method locks on the type, so two concurrent first calls cannot
        /// both configure appenders.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private static void ConfigureLog4NLogger()
        {
            // A successful earlier call makes every later call a no-op.
            if (log4nConfigured) { return; }
            // The settings directory is created first, because both the optional log4net.xml and
            // the default log file live there.
            string dataPath = DxuConsts.DXU_SETTINGS_DIRECTORY;
            if (!Directory.Exists(dataPath)) { Directory.CreateDirectory(dataPath); }
            string configPath = Path.Combine(dataPath, "log4net.xml");
            // A log4net.xml in the settings directory replaces the built-in setup entirely.
            if (File.Exists(configPath))
            {
                log4net.Config.XmlConfigurator.Configure(new FileInfo(configPath));
            }
            else
            {
                log4net.Repository.Hierarchy.Hierarchy hierarchy = (log4net.Repository.Hierarchy.Hierarchy)log4net.LogManager.GetRepository();
                log4net.Appender.TraceAppender traceAppender = new log4net.Appender.TraceAppender();
                log4net.Layout.PatternLayout patternLayout = new log4net.Layout.PatternLayout();
                // %timestamp is milliseconds since the program started, padded to eight
                // characters; the thread name, level, logger and calling method follow.
                patternLayout.ConversionPattern = "%8timestamp [%8thread] %5level %logger %method - %message%newline";
                patternLayout.ActivateOptions();
                traceAppender.Layout = patternLayout;
                traceAppender.ActivateOptions();
                hierarchy.Root.AddAppender(traceAppender);
                log4net.Appender.RollingFileAppender fileAppender = new log4net.Appender.RollingFileAppender();
                fileAppender.Layout = patternLayout;
                fileAppender.AppendToFile = true;
                // The log rolls by size: default.log keeps its fixed name and is capped at 1024
                // KB, with at most ten older files kept.
                fileAppender.RollingStyle = log4net.Appender.RollingFileAppender.RollingMode.Size;
                fileAppender.MaxSizeRollBackups = 10;
                fileAppender.MaximumFileSize = "1024KB";
                fileAppender.StaticLogFileName = true;
                fileAppender.File = Path.Combine(dataPath, "default.log");
                fileAppender.ActivateOptions();
                hierarchy.Root.AddAppender(fileAppender);
                // The Info level drops log.Debug calls, such as "configured." below, unless
                // log4net.xml lowers it.
                hierarchy.Root.Level = log4net.Core.Level.Info;
                hierarchy.Configured = true;
                
            }
            log.Debug("configured.");
            // Set only after configuration succeeds, so an exception above leaves it false, and
            // the next call tries again.
            log4nConfigured = true;
        }

        /// <summary>
        /// Releases the single-instance mutex, disposes it and clears the field. A release from a
        /// thread that does not own the mutex throws, and the exception is logged instead of
        /// propagated.
        /// </summary>
        public static void ReleaseMutex()
        {
            try
            {
                if (dxuMutex != null)
                {
                    dxuMutex.ReleaseMutex();
                    dxuMutex.Dispose();
                    dxuMutex = null;
                }
            }
            catch (Exception ex)
            {
                log.Error(ex);
            }
        }

        /// <summary>
        /// Returns true when this process created the named mutex. Otherwise it brings the running
        /// instance's window to the front, drops its own mutex reference and returns false.
        /// </summary>
        private static bool checkForOtherInstances()
        {
            bool newMutex;
            // initiallyOwned true makes the creating thread the owner at once; newMutex tells
            // whether this call created the system-wide mutex or opened an existing one.
            dxuMutex = new Mutex(true, "DXU_Mutex", out newMutex);
            if (!newMutex)
            {
                try
                {
                    // The running instance is looked up by its main window title; when no window
                    // has that title, nothing is brought forward.
                    dxuWindowHandle = SafeNativeMethods.FindWindow(null, "Velrara Configuration Studio");
                    if (dxuWindowHandle != IntPtr.Zero)
                    {
                        SafeNativeMethods.SetForegroundWindow(dxuWindowHandle);
                    }
                    dxuMutex = null;
                    // When called from Main, no App exists yet, so Current is null and the false
                    // return alone stops startup.
                    Application application = Application.Current;
                    if (application != null)
                    {
                        application.Shutdown();
                    }
                }
                catch (Exception ex)
                {
                    log.Error(ex);
                }
                return false;
            }
            return true;
        }

        private void App_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            // Marking the exception handled keeps WPF from ending the process; the closing of the
            // window is then queued on the dispatcher.
            e.Handled = true;
            log.Error(e.Exception);
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                MessageBox.Show("An unexpected Error has occurred.\nDXU will close.", e.Exception.Message);
                if (this.MainWindow != null)
                {
                    WpfUtility.MainWindow.Close();
                }
            }));
        }

        private void SetLanguageAndTheme()
        {
            // Both the formatting culture and the resource culture of the UI thread follow the
            // locale name from settings.
            Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = new CultureInfo(SettingsManager.CurrentSettings.LOCALE_NAME);
            // DevExpress applies this theme name application-wide.
            ThemeManager.ApplicationThemeName = SettingsManager.CurrentSettings.THEME_NAME;
        }

        #region Plugin Loading & NetworkAddress events

        /// <summary>
        /// Called when the application STARTS UP
        /// </summary>
        private void OnApplicationStarted()
        {
            // Runs on a background thread, so plugin loading and discovery setup do not hold up
            // the first window.
            log.Info("Application started");

            LoadPlugins();
            InitializeDiscoveryManager();

            log.Info("Finished loading components");
        }

        /// <summary>
        /// check if the file is whitelisted for loading.
        /// </summary>
        /// <param name="path">the path with file name which should be checked.</param>
        /// <returns>true:whitelisted false: otherwise</returns>
        private bool PluginNameIsWhitelisted(string path)
        {
            // Only two plugin names are accepted, matched exactly and case-sensitively on the file
            // name without extension. "Scan2Config.dll" loads, while "scan2config.dll" is skipped.
            string fileName = Path.GetFileNameWithoutExtension(path);
            return fileName.Equals("FirmwareUtility") || fileName.Equals("Scan2Config");
        }

        /// <summary>
        /// Dynamically loads plugins
        /// </summary>
        private void LoadPlugins()
        {
            // Scans the plugin directory for DLLs, loads only the whitelisted ones and collects
            // their PluginWindow subclasses. The collected types are handed to the main window on
            // the UI thread. A missing directory is created for the next start.
            log.Info("loading plugins from " + DxuConsts.DXU_PLUGIN_DIRECTORY);
            if (Directory.Exists(DxuConsts.DXU_PLUGIN_DIRECTORY))
            {
                string[] files = Directory.GetFiles(DxuConsts.DXU_PLUGIN_DIRECTORY, "*.dll");
                if (files == null)
                {
                    log.Warn("no plugins found");
                    return;
                }

                List<Type> pluginObjects = new List<Type>();

                foreach (string path in files)
                {
                    if (!PluginNameIsWhitelisted(path))
                    {
                        log.Debug("skipping plugin: " + path);
                        continue;
                    }

                    log.Info("loading plugin: " + path);
                    // GetTypes can throw when some types fail to load; the catch then skips that
                    // whole assembly and moves on to the next file.
                    try
                    {
                        //Load the Assembly object
                        Assembly assembly = Assembly.LoadFile(Path.Combine(DxuConsts.DXU_PLUGIN_DIRECTORY, path));

                        //validate that the assemblies are supported)...
                        Type[] types = assembly.GetTypes();
                        if (types != null)
                        {
                            foreach (Type t in types)
                            {
                                // Only classes derived from PluginWindow are collected;
                                // PluginWindow itself does not count as its own subclass.
                                if (t.IsSubclassOf(typeof(PluginWindow)))
                                {
                                    log.Info("found " + t);
                                    pluginObjects.Add(t);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        log.Error("failed to load plugin: " + path);
                        log.Error(ex);
                    }
                }

                // The types go to the window through the dispatcher, because in the GUI this
                // method runs on a background thread. If MainWindow is not a MainWindow instance
                // by then, the plugins are not passed on.
                if (pluginObjects.Count > 0)
                {
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        MainWindow mainWindow = this.MainWindow as MainWindow;
                        if (mainWindow != null)
                        {
                            mainWindow.LoadPlugins(pluginObjects.ToArray());
                        }
                    }));
                }
            }
            else
            {
                var pluginDirectory = DxuConsts.DXU_PLUGIN_DIRECTORY;
                log.Error("plugins directory not found: " + pluginDirectory);
                try
                {
                    // Creating the directory here means the next start finds it, even though no
                    // plugins load this time.
                    Directory.CreateDirectory(pluginDirectory);
                    log.Info("plugin directory created.");
                }
                catch (Exception e)
                {
                    log.Error(e);
                }
            }
            log.Info("leaving loadPlugins()");
        }


        /// <summary>
        /// Wires every discovery source into DiscoveryManager and starts the UDP listener, a 10 s
        /// check for other instances on the network and a background discovery broadcast.
        /// </summary>
        private void InitializeDiscoveryManager()
        {
            //listen for changes to the network address (i.e. joined a new wifi network)
            NetworkChange.NetworkAddressChanged += NetworkAddressChanged;
            //check for the insertion or removal of usb devices (i.e. USB Cradle ADAPTER)
            AddInsertUSBHandler();
            // Both WMI watchers are created here, insertion first; each failure is caught inside
            // its own method.
            AddRemoveUSBHandler();

            //check for rapi devices
            RapiHelper.RAPIConnected += OnRapiConnected;
            // RAPI connect and disconnect events run the same device checks as USB events,
            // directly and without delay.
            RapiHelper.RAPIDisconnected += OnRapiDisconnected;

            //start listening for any broadcast responses
            if (!UdpListener.StartListener()) //any messages from the mobility devices (status, pairing request, unpairing request)
            {
                // A failed listener is only logged; USB, RAPI and network-change discovery still
                // run.
                log.Error("Automatic discovery of devices will not work");
            }

            // Fires 10 s after start. The handler disposes the timer on its first run, so the
            // report appears only once.
            System.Timers.Timer discoverTimer = new System.Timers.Timer(10000);//after 10 seconds
            discoverTimer.Elapsed += Timer_Elapsed;
            discoverTimer.Enabled = true;

            // The broadcast runs on a background thread, so it does not keep the process alive at
            // exit.
            new Thread(UdpListener.BroadcastPcDiscoveryMessage) { IsBackground = true }.Start();
        }

        /// <summary>
        /// After 10 seconds of starting up, alert the user if there are other instances already running. (that are not us)
        /// </summary>
        /// <param name="sender">the object sending this request</param>
        /// <param name="e">Event arguments</param>
        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Timer callbacks arrive on a thread-pool thread, so the window check and the message
            // are marshalled to the dispatcher; the timer is also disposed inside that dispatched
            // action.
            try
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    MainWindow main = WpfUtility.MainWindow;
                    if (main != null)
                    {
                        string[] ips = UdpListener.OtherDxuIps;
                        if (ips != null && ips.Length > 0)
                        {
                            // The wording follows the count: two addresses give "There are 2 other
                            // instances of DXU running on your network at the following
                            // addresses", followed by one tab-indented address per line.
                            string strMsg = "There " + (ips.Length > 1 ? "are " : "is ") + ips.Length + " other instance" + (ips.Length > 1 ? "s" : "") + " of DXU running on your network at the following address" + (ips.Length > 1 ? "es" : "") + "\n\t";
                            strMsg += string.Join("\n\t", ips);
                            // The box is shown only when the locale is en-US or en, because the
                            // text is not translated.
                            main.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                //only present english translated message
                                if (SettingsManager.CurrentSettings.LOCALE_NAME.Equals(CultureInfo.GetCultureInfo("en-US").Name)
                                || SettingsManager.CurrentSettings.LOCALE_NAME.Equals(CultureInfo.GetCultureInfo("en").Name))
                                {
                                    DXMessageBox.Show(strMsg, "Multiple DXU detected");
                                }
                            }));
                        }
                    }
                    (sender as System.Timers.Timer).Dispose();
                }));
            }
            catch (Exception ex)
            {
                log.Error(ex);
            }
        }

        /// <summary>
        /// Add the event handler
        /// </summary>
        private void AddRemoveUSBHandler()
        {
            // WMI scope for the standard CIMV2 namespace, with privileges enabled for the event
            // subscription.
            ManagementScope scope = new ManagementScope("root\\CIMV2");
            scope.Options.EnablePrivileges = true;
            try
            {
                WqlEventQuery query = new WqlEventQuery();
                query.EventClassName = "__InstanceDeletionEvent";
                // WMI polls for USB controller-device removals once per second, and each event
                // runs both the ADB and the RAPI removal handlers.
                query.WithinInterval = new TimeSpan(0, 0, 1);
                query.Condition = @"TargetInstance ISA 'Win32_USBControllerdevice'";
                eventWatcher = new ManagementEventWatcher(scope, query);
                eventWatcher.EventArrived += new EventArrivedEventHandler(OnUsbRemovedAdbHandling);
                eventWatcher.EventArrived += new EventArrivedEventHandler(OnUsbRemovedRapiHandling);

                eventWatcher.Start();
            }
            catch (Exception e)
            {
                // A setup failure is written only to the console, and the watcher is stopped.
                Console.WriteLine(e.Message);
                if (eventWatcher != null)
                    eventWatcher.Stop();
            }
        }

        /// <summary>
        /// Same as the removal setup, but for creation events: each USB insertion runs the ADB and
        /// RAPI insertion handlers. Failures are logged as well as printed.
        /// </summary>
        private void AddInsertUSBHandler()
        {
            ManagementScope scope = new ManagementScope("root\\CIMV2");
            scope.Options.EnablePrivileges = true;
            try
            {
                WqlEventQuery query = new WqlEventQuery();
                query.EventClassName = "__InstanceCreationEvent";
                query.WithinInterval = new TimeSpan(0, 0, 1);
                query.Condition = @"TargetInstance ISA 'Win32_USBControllerdevice'";
                eventWatcher = new ManagementEventWatcher(scope, query);
                eventWatcher.EventArrived += new EventArrivedEventHandler(OnUsbInsertedAdbHandling);
                eventWatcher.EventArrived += new EventArrivedEventHandler(OnUsbInsertedRapiHandling);

                eventWatcher.Start();
            }
            catch (Exception e)
            {
                log.Error(e);
                Console.WriteLine(e.Message);
                if (eventWatcher != null)
                    eventWatcher.Stop();
            }
        }

        #endregion

        #region ADB_Events
        /// <summary>
        /// Synchronized instance methods lock on the App, so the four USB handlers run one at a
        /// time while they decide whether to spawn a worker.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private void OnUsbInsertedAdbHandling(object sender, EventArgs e)
        {
            log.Info("");
            if (UsbInsertionAdbThread != null && UsbInsertionAdbThread.IsAlive)
            {
                log.Info("another Thread is running not spawning more");
                return;
            }
            log.Info("spawning a new UsbInsertedThread");
            // The worker polls for newly added ADB devices until one check succeeds or time runs
            // out.
            UsbInsertionAdbThread = new Thread(() =>
            {
                try
                {
                    //check for added devices for 120 seconds
                    bool status = false;
                    // With 4,000 ms between checks and 120,000 ms allowed, there are about 30
                    // checks at most.
                    int totalMs = 120 * 1000;
                    int increment = 4000;

                    log.Info("will check every " + increment + "ms allowing " + totalMs + "ms to be discovered");

                    // Times are in milliseconds, derived from DateTime.Now ticks at 10,000 ticks
                    // per millisecond.
                    long timeout = (DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond) + totalMs;
                    // The loop also ends as soon as the field no longer refers to this thread.
                    while (Thread.CurrentThread == UsbInsertionAdbThread && (timeout > DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond) )
                    {
                        //check anything that was added
                        if (!status && DiscoveryManager.CheckAddedAdbDevices())
                        {
                            log.Info("adb add succeeded");
                            status = true;
                        }

                        if (status)
                        {
                            log.Info("adb is looking good now");
                            break; //early break for success
                        }

                        long tleft = timeout - DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
                        log.Debug("adb:" + (status ? "done" : "waiting") + " sleeping " + increment + "ms " + tleft + "ms remain");
                        Thread.Sleep(increment);
                    }
                }
                finally
                {
                    log.Info("leaving UsbInsertedThread");
                    // Clearing the field lets the next insertion or network change start a fresh
                    // poller.
                    UsbInsertionAdbThread = null;
                }
            });
            UsbInsertionAdbThread.Name = "adbusbin";
            UsbInsertionAdbThread.Start();
        }


        [MethodImpl(MethodImplOptions.Synchronized)]
        private void OnUsbRemovedAdbHandling(object sender, EventArgs e)
        {
            log.Info("sender: " + sender);
            log.Info("EventArgs: " + e);

            if (UsbRemovalAdbThread != null && UsbRemovalAdbThread.IsAlive)
            {
                log.Info("another UsbRemovedThread is already running, not spawning another");
                return;
            }

            // The removal worker never clears its field, so the IsAlive check is what allows a new
            // worker once the old one has finished.
            log.Info("UsbRemovedThread was" + ((UsbRemovalAdbThread == null) ? "" : " not") + " null");

            log.Info("spawning another UsbRemovedThread");
            UsbRemovalAdbThread = new Thread(() =>
            {
                log.Info("entering UsbRemovedThread");
                // A short pause before checking; this worker runs the removal check only if it is
                // still the current worker.
                Thread.Sleep(64); //seems to echo a couple times with rapid removal

                if (Thread.CurrentThread == UsbRemovalAdbThread)
                {
                    DiscoveryManager.CheckRemovedAdbDevices();
                }

                log.Info("leaving UsbRemovedThread");
            });
            UsbRemovalAdbThread.Name = "adbusbrm";
            UsbRemovalAdbThread.Start();
        }
        #endregion
        #region RAPI_Events
        [MethodImpl(MethodImplOptions.Synchronized)]
        private void OnUsbInsertedRapiHandling(object sender, EventArgs e)
        {
            log.Info("");
            if (UsbInsertionRapiThread != null && UsbInsertionRapiThread.IsAlive)
            {
                log.Info("another already running, not spawning another");
                return;
            }
            UsbInsertionRapiThread = new Thread(() =>
            {
                try
                {
                    log.Info("entering");
                    // The RAPI connection is reset so that the new device is picked up, and after
                    // a 2 s pause the added-device check runs.
                    RapiHelper.Reset(); //close for new device
                    Thread.Sleep(2000);//let connectionmanager see it first
                    DiscoveryManager.CheckAddedRAPIDevices();
                }
                finally
                {
                    UsbInsertionRapiThread = null;
                    log.Info("leaving");
                }
            });
            UsbInsertionRapiThread.Name = "rapusbin";
            log.Info("starting thread: " + UsbInsertionRapiThread.Name);
            UsbInsertionRapiThread.Start();
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        private void OnUsbRemovedRapiHandling(object sender, EventArgs e)
        {
            log.Info("");

            if (UsbRemovalRapiThread != null && UsbRemovalRapiThread.IsAlive)
            {
                log.Info("another is running, not spawning more");
                return;
            }

            UsbRemovalRapiThread = new Thread(() =>
            {
                try
                {
                    log.Info("entering");
                    // Waits 2 s before running the removed-device check.
                    Thread.Sleep(2000);
                    DiscoveryManager.CheckRemovedRAPIDevices();
                }
                finally
                {
                    UsbRemovalRapiThread = null;
                    log.Info("leaving");
                }
            });
            UsbRemovalRapiThread.Name = "rapusbrm";
            UsbRemovalRapiThread.Start();
        }

        /// <summary>
        /// Runs the added-device check directly on the thread that raised the RAPI event, without a
        /// worker thread or delay.
        /// </summary>
        private void OnRapiConnected()
        {
            log.Info("before");
            DiscoveryManager.CheckAddedRAPIDevices();
            log.Info("after");
        }

        private void OnRapiDisconnected()
        {
            log.Info("before");
            DiscoveryManager.CheckRemovedRAPIDevices();
            log.Info("after");
        }

        #endregion

        /// <summary>
        /// A network address change triggers a full rediscovery. The ADB poller is then restarted
        /// through the guarded handler, so no second poller starts while one is alive.
        /// </summary>
        private void NetworkAddressChanged(object sender, EventArgs e)
        {
            log.Info("");
            DiscoveryManager.DiscoverAllNearbyDevices();
            OnUsbInsertedAdbHandling(sender, e);
        }

        #region Others

        /// <summary>
        /// Called when Application exits
        /// </summary>
        private void Application_Exit(object sender, ExitEventArgs e)
        {
            // Only drops the reference; releasing and disposing the mutex is done by ReleaseMutex.
            dxuMutex = null;
            log.Info("Exiting Application");
        }

        /// <summary>
        /// A port that does not parse as an integer is ignored without any message; a valid one
        /// goes to DxuSettings.
        /// </summary>
        private static void SetServicePort(string portStr)
        {
            int value;
            if (int.TryParse(portStr, out value))
            {
                DxuSettings.SetServicePort(value);
            }
        }

        #endregion

    }
}
