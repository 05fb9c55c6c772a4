using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using DeviceStandIn;
using Dxu.Code;
using Dxu.Model;
using DXU_SDK;
using UI_Engine;
using Xunit;

namespace DXU.Tests
{
    /// <summary>001's WPF-free jobs: the headless apply and manifest calls, discovery over adb and UDP, the settings.</summary>
    public class DxuAppTests
    {
        /// <summary>
        /// Runs once per test process, so every test here shares that one folder, and the settings
        /// test writes there instead of into the user's own configuration.
        /// </summary>
        static DxuAppTests()
        {
            // The settings folder lies under the user's application data, which XDG_CONFIG_HOME places here.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", TempDir());
        }

        [Fact]
        public void ApplyConfigPostsToTheEndpointOfEachSchema()
        {
            // The stand-in's default settings are V1; each device takes only its own schema's endpoint.
            const string v2Settings = "<configuration><params><string id=\"device:name\"/></params><values/><messages/></configuration>";
            // The enum prints as V1 or V2, so each pass posts "dock V1" or "dock V2", and its
            // check tells the two runs apart.
            foreach (schema version in new[] { schema.V1, schema.V2 })
            {
                using (var device = new Device(version == schema.V2 ? v2Settings : null))
                {
                    device.Start();
                    string reply;
                    HttpStatusCode status = Dxu.Utility.HttpUtil.ApplyConfig("http://127.0.0.1:" + device.Port, null, version,
                        "<configuration><values><string ref=\"device:name\" value=\"dock " + version + "\"/></values></configuration>", out reply);
                    Assert.Equal(HttpStatusCode.OK, status);
                    Assert.Contains("dock " + version, device.Settings);
                }
            }
            string none;
            // A blank base URL gives status 0 and a null reply rather than an exception, the same
            // status a caller gets when no HTTP answer comes.
            Assert.Equal((HttpStatusCode)0, Dxu.Utility.HttpUtil.ApplyConfig(" ", null, schema.V1, "<configuration/>", out none));
            Assert.Null(none);
        }

        [Fact]
        public void DeployManifestUploadsUpdateAndInstallAndLogsAMissingFile()
        {
            string dir = TempDir();
            string firmware = Path.Combine(dir, "fw.bin"), package = Path.Combine(dir, "app.apk"), missing = Path.Combine(dir, "gone.apk");
            File.WriteAllBytes(firmware, new byte[] { 1, 2, 3 });
            File.WriteAllBytes(package, new byte[] { 4, 5 });
            string manifest = Path.Combine(dir, "pkg.man");
            // Absolute paths on CRLF lines: one firmware file under [update] and two files under
            // [install], the second of which is never written.
            File.WriteAllText(manifest, "[update]\r\n" + firmware + "\r\n[install]\r\n" + package + "\r\n" + missing + "\r\n");
            using (var device = new Device())
            {
                device.Start();
                string log = Dxu.Utility.HttpUtil.ApplyDeployManifest("http://127.0.0.1:" + device.Port, OSType.Android, schema.V2, "1.0.0", manifest);
                Assert.Equal(new byte[] { 1, 2, 3 }, device.Uploads["firmwareUpdate"]);
                Assert.Equal(new byte[] { 4, 5 }, device.Uploads["install"]);
                Assert.Contains("Firmware update result code: OK", log);
                Assert.Contains("Install result code: OK", log);
                // The missing file shows up as an error element in the returned log next to the
                // result lines, rather than failing the whole call.
                Assert.Contains("<error value=\"Deployment install file not found: " + missing + "\"/>", log);
            }
            Directory.Delete(dir, true);
        }

        [Fact]
        public void AdbDeviceIsReportedOnItsForwardedPort()
        {
            string path = Environment.GetEnvironmentVariable("PATH");
            var found = new List<DeviceUrl>();
            EventHandler<DiscoveryEventArgs> record = (sender, e) => found.Add(e.DeviceURL);
            using (var device = new Device())
            {
                device.Start();
                SettingsManager.CurrentSettings.DEVICE_HTTP_PRIMARY_PORT = device.Port;
                Environment.SetEnvironmentVariable("PATH", Path.Combine(RepoRoot(), "stubs", "adb") + Path.PathSeparator + path);
                Environment.SetEnvironmentVariable("ADB_STUB_SERIAL", device.SerialNumber);
                DiscoveryManager.OnDeviceDiscovered += record;
                try
                {
                    // The first check reports the newly attached serial and raises
                    // OnDeviceDiscovered. The second finds it already listed and returns false
                    // without raising it, hence exactly one recorded URL.
                    Assert.True(DiscoveryManager.CheckAddedAdbDevices());
                    Assert.False(DiscoveryManager.CheckAddedAdbDevices());
                }
                finally
                {
                    DiscoveryManager.OnDeviceDiscovered -= record;
                    DiscoveryManager.ClearAdbDeviceList();
                    Environment.SetEnvironmentVariable("PATH", path);
                    Environment.SetEnvironmentVariable("ADB_STUB_SERIAL", null);
                }
                DeviceUrl url = Assert.Single(found);
                Assert.Equal(UrlType.ADB, url.ChannelType);
                string info;
                Assert.Equal(HttpStatusCode.OK, Dxu.HttpUtil.Get(Dxu.HttpUtil.EndpointUrl(url.ToHttpUrl(), "getInfo"), null, false, out info));
                Assert.Contains(device.SerialNumber, info);
            }
        }

        [Fact]
        public void AdbDevicesSkipsTheServerStatusLines()
        {
            string dir = TempDir(), path = Environment.GetEnvironmentVariable("PATH");
            string adb = Path.Combine(dir, "adb");
            File.WriteAllText(adb, "#!/bin/sh\necho '* daemon not running; starting now at tcp:5037'\necho '* daemon started successfully'\n" +
                "echo 'List of devices attached'\nprintf 'S1\\tdevice\\n'\n");
            // SetUnixFileMode is not supported on Windows and the script needs /bin/sh, so this
            // test runs on Unix-like systems only.
            File.SetUnixFileMode(adb, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
            Environment.SetEnvironmentVariable("PATH", dir + Path.PathSeparator + path);
            try
            {
                Assert.Equal(new Dictionary<string, string> { { "S1", "device" } }, AdbHelper.AdbDevices());
            }
            finally
            {
                Environment.SetEnvironmentVariable("PATH", path);
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void DeviceAnswerOnThePcPortIsAWifiDevice()
        {
            var found = new List<DeviceUrl>();
            EventHandler<DiscoveryEventArgs> record = (sender, e) => { lock (found) found.Add(e.DeviceURL); };
            using (var device = new Device())
            {
                device.Start();
                int pcPort = FreeUdpPort();
                // Set before StartListener, which listens on this port; the query below names it
                // as the port to answer to.
                SettingsManager.CurrentSettings.PC_UDP_PRIMARY_PORT = pcPort;
                DiscoveryManager.OnDeviceDiscovered += record;
                try
                {
                    Assert.True(UdpListener.StartListener());
                    // The query UdpListener broadcasts, sent to the device stand-in alone.
                    using (var udp = new UdpClient())
                    {
                        // Five zero-padded digits of the PC port, then CRLF, then DXU: port 5001
                        // gives "05001\r\nDXU".
                        byte[] query = Encoding.ASCII.GetBytes(pcPort.ToString("D5") + "\r\nDXU");
                        udp.Send(query, query.Length, new IPEndPoint(IPAddress.Loopback, device.UdpPort));
                    }
                    // Polls up to 50 times at 100 ms, about five seconds, and stops as soon as the
                    // device's answer has raised the event.
                    for (int i = 0; i < 50 && found.Count == 0; i++)
                    {
                        Thread.Sleep(100);
                    }
                }
                finally
                {
                    DiscoveryManager.OnDeviceDiscovered -= record;
                }
                DeviceUrl url = Assert.Single(found);
                Assert.Equal(UrlType.WIFI, url.ChannelType);
                Assert.Equal("http://127.0.0.1:" + device.Port, url.ToHttpUrl());
            }
        }

        [Fact]
        public void SettingsAndPasswordCacheOutliveTheRun()
        {
            // Set on the loaded settings before cloning, so the saved clone carries it and the
            // reload must return it along with the locale.
            SettingsManager.CurrentSettings.SHOW_WIFI_WARNING = false;
            DxuSettings edited = SettingsManager.CurrentSettings.clone();
            edited.LOCALE_NAME = "de-DE";
            SettingsManager.SerializeAndRefresh(edited);
            // Stored under a relative name and found after the reload by its full path, while
            // b.dxu, which is removed again, is gone.
            SettingsManager.SetCachedPassword("a.dxu", "secret");
            SettingsManager.SetCachedPassword("b.dxu", "other");
            SettingsManager.RemoveCachedPassword("b.dxu");

            // A new run starts with nothing loaded.
            foreach (string field in new[] { "currentSettings", "passwords" })
            {
                // Nulls the private static fields so that the next access loads settings and
                // passwords from disk again; if a field is renamed, GetField gives null and
                // SetValue throws.
                typeof(SettingsManager).GetField(field, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            }
            Assert.Equal("de-DE", SettingsManager.CurrentSettings.LOCALE_NAME);
            Assert.False(SettingsManager.CurrentSettings.SHOW_WIFI_WARNING);
            Assert.Equal("secret", SettingsManager.GetCachedPassword(Path.GetFullPath("a.dxu")));
            Assert.Null(SettingsManager.GetCachedPassword("b.dxu"));
        }

        [Fact]
        public void EulaSettingWithoutContentReadsAsNull()
        {
            EULASettings eula = SettingsManager.DeserializeEULA("<EulaSettings><EulaSetting><PackageName>com.calnevan.surelock</PackageName></EulaSetting></EulaSettings>");
            EULASetting setting = Assert.Single(eula.EULASetting);
            Assert.Null(setting.Content);
        }

        static string TempDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "dxuapp-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        static string RepoRoot()
        {
            string dir = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "DXU.sln")))
            {
                // BaseDirectory ends in a separator, and GetDirectoryName of such a path returns
                // the same folder, so trimming the separator first makes each step go up one
                // level.
                dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
            }
            return dir;
        }

        static int FreeUdpPort()
        {
            // Port 0 lets the system choose a free loopback port, and the socket is closed on
            // return so that the listener can bind it.
            using (var probe = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                return ((IPEndPoint)probe.Client.LocalEndPoint).Port;
            }
        }
    }
}
