using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Dxu.Model;
using Dxu.Utility;
using log4net;

namespace Dxu.Code
{
    /// <summary>
    /// Wi-Fi discovery. Every datagram is framed as the service's deploy request: the sender's port in five
    /// digits, then CRLF-separated lines. DXU sends "PPPPP\r\nDXU" (PPPPP its UDP port) to the devices' UDP
    /// port; a device answers "HHHHH\r\nDEVICE" (HHHHH its HTTP port), optionally with a deploy manifest as
    /// the next line. Another DXU that hears the query is remembered, and answered once with a query.
    /// </summary>
    public static class UdpListener
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(UdpListener));
        private const string DXU_LINE = "DXU";
        private static readonly List<string> otherDxuIps = new List<string>();

        public static string[] OtherDxuIps
        {
            get
            {
                lock (otherDxuIps)
                {
                    return otherDxuIps.ToArray();
                }
            }
        }

        /// <summary>
        /// Listens on the PC UDP port; false when the port cannot be bound.
        /// </summary>
        public static bool StartListener()
        {
            try
            {
                var client = new UdpClient(SettingsManager.CurrentSettings.PC_UDP_PRIMARY_PORT);
                new Thread(Listen) { IsBackground = true, Name = "udplisten" }.Start(client);
                return true;
            }
            catch (Exception ex)
            {
                log.Error(ex);
                return false;
            }
        }

        /// <summary>
        /// Asks the devices on the network to answer.
        /// </summary>
        public static void BroadcastPcDiscoveryMessage()
        {
            Send(Query(), new IPEndPoint(IPAddress.Broadcast, SettingsManager.CurrentSettings.DEVICE_UDP_PRIMARY_PORT));
        }

        private static void Listen(object client)
        {
            var udp = (UdpClient)client;
            while (true)
            {
                var from = new IPEndPoint(IPAddress.Any, 0);
                byte[] message;
                try
                {
                    message = udp.Receive(ref from);
                }
                catch (SocketException ex)
                {
                    log.Debug(ex);
                    continue;
                }
                string text = Encoding.ASCII.GetString(message);
                int port;
                string[] lines = text.Length > 5 ? text.Substring(5).Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries) : new string[0];
                if (lines.Length == 0 || !int.TryParse(text.Substring(0, 5), out port))
                {
                    continue;
                }
                string ip = from.Address.ToString();
                if (lines[0] == DXU_LINE)
                {
                    OnOtherDxu(from.Address, port);
                    continue;
                }
                log.Info("device at " + ip + ":" + port);
                DiscoveryManager.InvokeDiscoveryCallback(new DiscoveryEventArgs(new DeviceUrl
                {
                    ChannelType = ip == AppConsts.USB_IP_ADDRESS ? UrlType.USB : UrlType.WIFI,
                    IPv4Address = ip,
                    HttpPort = port,
                    VncPort = SettingsManager.CurrentSettings.DEVICE_VNC_PRIMARY_PORT
                }, false, false, lines.Length > 1 ? lines[1] : null));
            }
        }

        private static void OnOtherDxu(IPAddress address, int port)
        {
            bool own = IPAddress.IsLoopback(address) || NetworkInterface.GetAllNetworkInterfaces()
                .SelectMany(n => n.GetIPProperties().UnicastAddresses).Any(a => a.Address.Equals(address));
            lock (otherDxuIps)
            {
                if (own || otherDxuIps.Contains(address.ToString()))
                {
                    return;
                }
                otherDxuIps.Add(address.ToString());
            }
            Send(Query(), new IPEndPoint(address, port));
        }

        private static byte[] Query()
        {
            return Encoding.ASCII.GetBytes(SettingsManager.CurrentSettings.PC_UDP_PRIMARY_PORT.ToString("D5") + "\r\n" + DXU_LINE);
        }

        private static void Send(byte[] datagram, IPEndPoint to)
        {
            try
            {
                using (var udp = new UdpClient { EnableBroadcast = true })
                {
                    udp.Send(datagram, datagram.Length, to);
                }
            }
            catch (Exception ex)
            {
                log.Error(ex);
            }
        }
    }
}
