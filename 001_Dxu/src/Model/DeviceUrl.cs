/*
 * Holds one device's address, ports, connection flags and channel type, and turns them into HTTP
 * or VNC address strings; a new instance starts as OFFLINE.
 */
using System;

namespace Dxu.Model
{
    public class DeviceUrl
    {
        public DeviceUrl()
        {
            ChannelType = UrlType.OFFLINE;
        }

        public UrlType ChannelType { get; set; }
        public int HttpPort { get; set; }
        public int VncPort { get; set; }
        public string IPv4Address { get; set; }
        public bool IsConnected { get; set; }
        public bool IsManuallyAdded { get; set; }

        public string ToHttpUrl()
        {
            if (!string.IsNullOrWhiteSpace(IPv4Address))
            {
                if (IPv4Address.StartsWith("http://", StringComparison.OrdinalIgnoreCase))
                {
                    return IPv4Address + ((HttpPort == 80 || HttpPort < 1) ? string.Empty : ":" + HttpPort);
                }
                return string.Format("http://{0}", IPv4Address) + ((HttpPort == 80 || HttpPort < 1) ? string.Empty : ":" + HttpPort);
            }
            // With no address, only a RAPI channel gives a non-empty result.
            if (ChannelType == UrlType.RAPI)
                return "RAPI";
            else
                return "";
        }

        public string ToVncUrl()
        {
            // No scheme is added here, unlike ToHttpUrl.
            return (IPv4Address + ":" + VncPort);
        }
    }

}
