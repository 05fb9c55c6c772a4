using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using DeviceStandIn;
using DXU_SDK;
using Dxu;
using Xunit;

namespace DXU.Tests
{
    /// <summary>The SDK's device HTTP, uploads and manifest helpers, against the device stand-in on 127.0.0.1.</summary>
    public class SdkTests
    {
        [Fact]
        public void GetAndPostAskForTheCredentialUntilTheRightOneIsStored()
        {
            using (var device = new Device { Password = "secret" })
            {
                device.Start();
                string baseUrl = "http://127.0.0.1:" + device.Port;
                string posted = "<configuration><values><string ref=\"device:name\" value=\"renamed\"/></values></configuration>";
                string body;

                // With no credential stored, the device's answer counts as an authentication
                // status but not as a failure: the caller should ask for a password rather than
                // report a wrong one.
                var status = HttpUtil.Get(HttpUtil.EndpointUrl(baseUrl, "getSettings"), null, false, out body);
                Assert.True(HttpUtil.IsAuthenticationStatus(status));
                Assert.False(HttpUtil.IsAuthenticationFailure(status, HttpUtil.GetHostCredentials(baseUrl)), "no credential was stored yet");

                // A wrong password turns the same answer into a failure for both GET and POST, and
                // the refused post leaves the device's settings unchanged.
                HttpUtil.SetHostCredentials(baseUrl, "wrong");
                status = HttpUtil.Get(HttpUtil.EndpointUrl(baseUrl, "getSettings"), null, false, out body);
                Assert.True(HttpUtil.IsAuthenticationFailure(status, HttpUtil.GetHostCredentials(baseUrl)));
                status = HttpUtil.PostXml(HttpUtil.EndpointUrl(baseUrl, "uploadSettings"), null, false, posted, out body);
                Assert.True(HttpUtil.IsAuthenticationFailure(status, HttpUtil.GetHostCredentials(baseUrl)));
                Assert.DoesNotContain("renamed", device.Settings);

                // stored under the bare address, found for the URL
                HttpUtil.SetHostCredentials("127.0.0.1:" + device.Port, "secret");
                Assert.Equal(HttpStatusCode.OK, HttpUtil.Get(HttpUtil.EndpointUrl(baseUrl, "getSettings"), null, false, out body));
                Assert.Contains("<stringParam id=\"device:name\"", body);
                Assert.Equal(HttpStatusCode.OK, HttpUtil.PostXml(HttpUtil.EndpointUrl(baseUrl, "uploadSettings"), null, false, posted, out body));
                // The device writes the settings back in its own form, with a space before />, so
                // the check does not match the posted text literally.
                Assert.Contains("<string ref=\"device:name\" value=\"renamed\" />", device.Settings);
            }
        }

        [Fact]
        public void UploadReportsProgressAndTheDeviceRefusesAWrongSha1()
        {
            string file = Path.GetTempFileName();
            var bytes = new byte[300000];
            new Random(5).NextBytes(bytes);
            File.WriteAllBytes(file, bytes);
            try
            {
                using (var device = new Device())
                {
                    device.Start();
                    // A bare host and port without a scheme; the CommManager calls below take no
                    // URL of their own.
                    DxuHelper.DeviceURL = "127.0.0.1:" + device.Port;
                    var headers = new NameValueCollection();
                    HttpUtil.SetSha1(headers, StringUtil.FileSha1(file));
                    // Both start at -1 so the checks below prove that the callback ran; its last
                    // call reports both counts as the file length, 300000.
                    long current = -1, total = -1;
                    var p = new FileUploadParams { SizeOfFile = bytes.Length };

                    var status = CommManager.SendFirmwareUpdate(p, headers, file, 0, (c, t, state) => { current = c; total = t; }, null, OSType.Android, "1.0.0");
                    Assert.Equal(HttpStatusType.SUCCESS, CommManager.ResponseType(status));
                    Assert.Equal(bytes.Length, current);
                    Assert.Equal(bytes.Length, total);
                    Assert.Equal(bytes, device.Uploads["firmwareUpdate"]);

                    // Forty zeros cannot match the file's hash, so the device refuses the install:
                    // the reply is an ordinary failure, not worth resending, and no install upload
                    // is kept.
                    HttpUtil.SetSha1(headers, "0000000000000000000000000000000000000000");
                    status = CommManager.SendInstall(p, headers, file, 0, null, null, OSType.Android, "1.0.0");
                    Assert.Equal(HttpStatusType.OTHER_FAIL, CommManager.ResponseType(status));
                    Assert.False(DxuHelper.IsResendCondition(status));
                    Assert.False(device.Uploads.ContainsKey("install"));
                }
                // the device is gone: no reply, which is worth sending again
                var gone = CommManager.SendFirmwareUpdate(new FileUploadParams(), new NameValueCollection(), file, 0, null, null, OSType.Android, "1.0.0");
                Assert.Equal((HttpStatusCode)0, gone);
                Assert.True(DxuHelper.IsResendCondition(gone));
            }
            finally
            {
                DxuHelper.DeviceURL = null;
                File.Delete(file);
            }
        }

        [Fact]
        public void ManifestSectionsFilesAndSavedConfiguration()
        {
            string dir = Path.Combine(Path.GetTempPath(), "dxusdk-" + Guid.NewGuid().ToString("N"));
            string manifests = Path.Combine(dir, "Velrara", "DXUManifests");
            Directory.CreateDirectory(manifests);
            string manifest = Path.Combine(dir, "pkg.man");
            // Section names come back lower-cased ([Install] as install), entries are trimmed, and
            // blank lines and lines starting with ; are skipped.
            File.WriteAllText(manifest, "[update]\nfw.zip\n; not a file\n\n[Install]\n  app.apk  \nb.apk\n[config]\ncfg.dxu\n");
            File.WriteAllText(Path.Combine(manifests, "fw.zip"), "x");
            string saved = Path.Combine(dir, "cfg.xml");
            // Written as UTF-8 with a byte-order mark even though the declaration says utf-16, and
            // with xsi attributes on the root.
            File.WriteAllText(saved, "<?xml version=\"1.0\" encoding=\"utf-16\"?>\r\n<configuration xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" " +
                "xsi:noNamespaceSchemaLocation=\"dxu.xsd\"><values><bool ref=\"a\" value=\"true\"/></values></configuration>", new UTF8Encoding(true));
            string cwd = Directory.GetCurrentDirectory();
            try
            {
                var settings = StringUtil.IniSettings(manifest);
                Assert.Equal(new[] { "fw.zip" }, settings["update"]);
                Assert.Equal(new[] { "app.apk", "b.apk" }, settings["install"]);
                Assert.Equal(new[] { "cfg.dxu" }, settings["config"]);
                // A null or missing manifest path gives an empty result rather than an exception.
                Assert.Empty(StringUtil.IniSettings(null));
                Assert.Empty(StringUtil.IniSettings(Path.Combine(dir, "missing.man")));

                // off Windows the manifest directory is relative to the current one
                Directory.SetCurrentDirectory(dir);
                // A path that exists is returned as given, and a bare name is looked up in
                // Velrara/DXUManifests under the current directory; a name found in neither gives
                // null.
                Assert.Equal(manifest, StringUtil.FindDeployFile(manifest));
                Assert.Equal(Path.Combine(manifests, "fw.zip"), StringUtil.FindDeployFile("fw.zip"));
                Assert.Null(StringUtil.FindDeployFile("app.apk"));

                // TrimXml drops the byte-order mark, which GetString keeps as U+FEFF, along with
                // the declaration and line break before the root and the root's xsi attributes,
                // leaving a bare configuration element; it gives null for null.
                Assert.Equal("<configuration><values><bool ref=\"a\" value=\"true\"/></values></configuration>",
                    StringUtil.TrimXml(Encoding.UTF8.GetString(File.ReadAllBytes(saved))));
                Assert.Null(StringUtil.TrimXml(null));
            }
            finally
            {
                Directory.SetCurrentDirectory(cwd);
                Directory.Delete(dir, true);
            }
        }
    }
}
