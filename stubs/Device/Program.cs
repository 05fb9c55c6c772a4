// Device stand-in: starts the plain handheld device of Device.cs on 127.0.0.1.
using System;
using System.IO;
using System.Threading;

namespace DeviceStandIn
{
    public static class Program
    {
        /// <summary>
        /// Device &lt;port&gt; [settings.xml, or "" for a small default] [password]
        /// </summary>
        public static int Main(string[] args)
        {
            int port;
            if (args.Length < 1 || !int.TryParse(args[0], out port))
            {
                Console.Error.WriteLine("usage: Device <port> [settings.xml] [password]");
                return 1;
            }
            using (var device = new Device(args.Length > 1 && args[1].Length > 0 ? File.ReadAllText(args[1]) : null))
            {
                device.Password = args.Length > 2 ? args[2] : null;
                device.Start(port);
                Console.WriteLine("Device stand-in on http://127.0.0.1:" + device.Port + "/, discovery on UDP 127.0.0.1:" + device.UdpPort + " (Ctrl+C stops it)");
                var stop = new ManualResetEvent(false);
                Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };
                stop.WaitOne();
            }
            return 0;
        }
    }
}
