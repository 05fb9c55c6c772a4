using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using Dxu;

namespace DXU_SDK
{
    public enum HttpStatusType
    {
        SUCCESS, AUTH_FAIL, OTHER_FAIL
    }

    public enum OSType
    {
        NONE = 0, Windows, Android
    }

    /// <summary>
    /// Options of a firmware update or install, sent along with the file.
    /// </summary>
    public class FileUploadParams
    {
        public bool Silent { get; set; }
        public bool ForceUpdate { get; set; }
        /// <summary>
        /// None, Enterprise or Factory, as shown to the user.
        /// </summary>
        public string ResetType { get; set; }
        public long SizeOfFile { get; set; }
    }

    /// <summary>
    /// Called from the sending thread as the file goes out; 0 bytes means not yet started.
    /// </summary>
    public delegate void UploadProgress(long currentBytes, long totalBytes, object userState);

    /// <summary>
    /// Uploads to the current device (DxuHelper.DeviceURL): a POST of the file as the body to the
    /// endpoint firmwareUpdate, firmwareUpdateAxist or install, with the caller's headers (SHA-1,
    /// task) and the options in the query string. Each call blocks and returns the HTTP status, 0
    /// when the device does not answer.
    /// </summary>
    public static class CommManager
    {
        private const int CHUNK = 64 * 1024;

        public static HttpStatusType ResponseType(HttpStatusCode status)
        {
            if ((int)status >= 200 && (int)status < 300)
            {
                return HttpStatusType.SUCCESS;
            }
            return HttpUtil.IsAuthenticationStatus(status) ? HttpStatusType.AUTH_FAIL : HttpStatusType.OTHER_FAIL;
        }

        public static HttpStatusCode SendFirmwareUpdate(FileUploadParams uploadParams, NameValueCollection headers, string filePath, int reserved,
            UploadProgress progress, object userState, OSType os, string deviceFirmware)
        {
            return Upload("firmwareUpdate", uploadParams, headers, filePath, progress, userState, os, deviceFirmware);
        }

        public static HttpStatusCode SendFirmwareUpdateAxist(FileUploadParams uploadParams, NameValueCollection headers, string filePath, int reserved,
            UploadProgress progress, object userState, OSType os, string deviceFirmware)
        {
            return Upload("firmwareUpdateAxist", uploadParams, headers, filePath, progress, userState, os, deviceFirmware);
        }

        public static HttpStatusCode SendInstall(FileUploadParams uploadParams, NameValueCollection headers, string filePath, int reserved,
            UploadProgress progress, object userState, OSType os, string deviceFirmware)
        {
            return Upload("install", uploadParams, headers, filePath, progress, userState, os, deviceFirmware);
        }

        private static HttpStatusCode Upload(string endpoint, FileUploadParams uploadParams, NameValueCollection headers, string filePath,
            UploadProgress progress, object userState, OSType os, string deviceFirmware)
        {
            string url = HttpUtil.EndpointUrl(DxuHelper.DeviceURL, endpoint)
                + "?silent=" + uploadParams.Silent + "&forceUpdate=" + uploadParams.ForceUpdate
                + "&resetType=" + Uri.EscapeDataString(uploadParams.ResetType ?? "") + "&size=" + uploadParams.SizeOfFile
                + "&os=" + os + "&firmware=" + Uri.EscapeDataString(deviceFirmware ?? "");
            HttpWebRequest request = HttpUtil.CreateRequest(url, "POST", headers, DxuHelper.EnableProxy);
            request.ContentType = "application/octet-stream";
            request.AllowWriteStreamBuffering = false;
            byte[] reply;
            using (FileStream file = File.OpenRead(filePath))
            {
                long total = file.Length;
                request.ContentLength = total;
                return HttpUtil.Send(request, stream =>
                {
                    if (progress != null)
                    {
                        progress(0, total, userState);
                    }
                    byte[] buffer = new byte[CHUNK];
                    long sent = 0;
                    int read;
                    while ((read = file.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        stream.Write(buffer, 0, read);
                        sent += read;
                        if (progress != null)
                        {
                            progress(sent, total, userState);
                        }
                    }
                }, out reply);
            }
        }
    }
}
