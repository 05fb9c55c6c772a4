using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;

namespace Dxu
{
    /// <summary>
    /// HTTP to a device. A credential stored for the host goes along with every request as HTTP
    /// Basic authentication with an empty user name; the device answers 401 when it is missing
    /// or wrong. A request that gets no reply returns status 0.
    /// </summary>
    public static class HttpUtil
    {
        public const string TASK_COUNT_HEADER = "X-Task-Count";
        public const string TASK_HEADER = "X-Task";
        public const string SHA1_HEADER = "X-Sha1";

        private static readonly Dictionary<string, string> credentials = new Dictionary<string, string>();

        public static HttpStatusCode Get(string url, NameValueCollection headers, bool useProxy, out string body)
        {
            byte[] data;
            HttpStatusCode status = GetData(url, headers, useProxy, out data);
            body = data == null ? null : Encoding.UTF8.GetString(data);
            return status;
        }

        public static HttpStatusCode GetData(string url, NameValueCollection headers, bool useProxy, out byte[] data)
        {
            return Send(CreateRequest(url, "GET", headers, useProxy), null, out data);
        }

        public static HttpStatusCode PostXml(string url, NameValueCollection headers, bool useProxy, string xml, out string body)
        {
            HttpWebRequest request = CreateRequest(url, "POST", headers, useProxy);
            request.ContentType = "text/xml; charset=utf-8";
            byte[] content = Encoding.UTF8.GetBytes(xml ?? "");
            request.ContentLength = content.Length;
            byte[] data;
            HttpStatusCode status = Send(request, stream => stream.Write(content, 0, content.Length), out data);
            body = data == null ? null : Encoding.UTF8.GetString(data);
            return status;
        }

        /// <summary>
        /// http://host[:port]/name, from a base URL or a bare address.
        /// </summary>
        public static string EndpointUrl(string baseOrIp, string name)
        {
            string url = baseOrIp.Contains("://") ? baseOrIp : "http://" + baseOrIp;
            return url.TrimEnd('/') + "/" + name;
        }

        public static bool IsAuthenticationStatus(HttpStatusCode status)
        {
            return status == HttpStatusCode.Unauthorized || status == HttpStatusCode.Forbidden;
        }

        /// <summary>
        /// True when the device refused although a credential was already stored for it.
        /// </summary>
        public static bool IsAuthenticationFailure(HttpStatusCode status, string hostCredential)
        {
            return IsAuthenticationStatus(status) && !string.IsNullOrEmpty(hostCredential);
        }

        public static string GetHostCredentials(string host)
        {
            string credential;
            lock (credentials)
            {
                return credentials.TryGetValue(HostKey(host), out credential) ? credential : null;
            }
        }

        public static void SetHostCredentials(string host, string credential)
        {
            lock (credentials)
            {
                credentials[HostKey(host)] = credential;
            }
        }

        /// <summary>
        /// A credential stored under the device serial (in the same table as the hosts), or null: DXU
        /// itself stores credentials by host only.
        /// </summary>
        public static string GetCredentials(string serialNumber)
        {
            return GetHostCredentials(serialNumber);
        }

        public static void SetTaskCount(NameValueCollection headers, int count)
        {
            headers[TASK_COUNT_HEADER] = count.ToString();
        }

        public static void SetTask(NameValueCollection headers, int task)
        {
            headers[TASK_HEADER] = task.ToString();
        }

        /// <summary>
        /// Sets the SHA-1 of the file being sent; null removes it.
        /// </summary>
        public static void SetSha1(NameValueCollection headers, string sha1)
        {
            if (sha1 == null)
            {
                headers.Remove(SHA1_HEADER);
            }
            else
            {
                headers[SHA1_HEADER] = sha1;
            }
        }

        /// <summary>
        /// host:port of a URL, base URL, bare address or serial, so each form finds one entry.
        /// </summary>
        private static string HostKey(string host)
        {
            Uri uri;
            if (host != null && Uri.TryCreate(host.Contains("://") ? host : "http://" + host, UriKind.Absolute, out uri))
            {
                return uri.Host + ":" + uri.Port;
            }
            return host ?? "";
        }

        internal static HttpWebRequest CreateRequest(string url, string method, NameValueCollection headers, bool useProxy)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = method;
            if (!useProxy)
            {
                request.Proxy = null;
            }
            if (headers != null)
            {
                foreach (string name in headers.AllKeys)
                {
                    request.Headers[name] = headers[name];
                }
            }
            string credential = GetHostCredentials(url);
            if (credential != null)
            {
                request.Headers[HttpRequestHeader.Authorization] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(":" + credential));
            }
            return request;
        }

        /// <summary>
        /// Sends the request, with the body writeBody writes, if any; the reply body comes back in
        /// data, also for an error status.
        /// </summary>
        internal static HttpStatusCode Send(HttpWebRequest request, Action<Stream> writeBody, out byte[] data)
        {
            data = null;
            try
            {
                if (writeBody != null)
                {
                    using (Stream stream = request.GetRequestStream())
                    {
                        writeBody(stream);
                    }
                }
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    data = ReadAll(response);
                    return response.StatusCode;
                }
            }
            catch (Exception e) when (e is WebException || e is IOException || e is AggregateException)
            {
                // .NET 5 and later wrap the WebException of an unbuffered request stream.
                HttpWebResponse response = ((e as WebException) ?? (e.InnerException as WebException))?.Response as HttpWebResponse;
                if (response == null)
                {
                    return 0;
                }
                using (response)
                {
                    data = ReadAll(response);
                    return response.StatusCode;
                }
            }
        }

        private static byte[] ReadAll(HttpWebResponse response)
        {
            using (Stream stream = response.GetResponseStream())
            using (MemoryStream memory = new MemoryStream())
            {
                stream.CopyTo(memory);
                return memory.ToArray();
            }
        }
    }
}
