using System;
using System.Linq;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Microsoft.Win32;

namespace DxuService
{
    /**
     * The listener receives simple UDP messages on the configured port (default 3454). 
     */
    class DXUListener
    {
        private UdpClient listener;
        private Thread listenThread;
        private DXUService _service;

        public DXUListener(DXUService service, int port)
        {
            _service = service;
            try
            {
                listenThread = new Thread(listen);
                listenThread.Start(port);
            }
            catch (Exception exception)
            {
                Console.WriteLine(exception.ToString());
            }
        }

        /// <summary>
        /// Starts this thread if it is stopped
        /// </summary>
        public void start(int port)
        {
            // A new thread is created only after the previous one has ended. While a listener is
            // running, the port argument is ignored.
            if (listenThread.IsAlive) return;
            listenThread = new Thread(listen);
            listenThread.Start(port);
        }

        /// <summary>
        /// Stops this thread if it is running
        /// </summary>
        public void stop()
        {
            if (listenThread.IsAlive)
            {
                listenThread.Abort();
            }
            // Closing the client makes a blocked Receive throw, which ends the loop in listen.
            listener.Close();
        }

        /**
         * Called by the worker thread to listen to UDP messages
         */
        private void listen(object data)
        {
            // The field is set here so stop() can close it from another thread. The using releases
            // the socket once Receive throws or the thread is aborted.
            using (listener = new UdpClient((int) data))
            {
                listener.EnableBroadcast = true;
                listener.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                IPEndPoint groupEP = new IPEndPoint(IPAddress.Any, (int) data);
                while (true)
                {
                    // Receive blocks until a datagram arrives and overwrites groupEP with the
                    // sender, whose address becomes the DXU target.
                    byte[] message = listener.Receive(ref groupEP);
                    if (message != null && message.Length > 0)
                    {
                        processMessage(message, groupEP.Address);
                    }
                }
            }
        }

        /// <summary>
        /// Tasklist to do when there is an error handling the message
        /// </summary>
        /// <param name="message">The message causing the error</param>
        private void onError(byte[] message)
        {
        }

        /// <summary>
        /// This method takes the message and spawns a DXU.exe process to handle the download to its sender, which
        /// DXU deploys to only once the sender answers its discovery as a terminal. The manifest is taken from the
        /// manifests folder whatever folder the message names
        /// </summary>
        /// <param name="message">The message received by the listener</param>
        /// <param name="ip">the source address of the message</param>
        private void processMessage(byte[] message, IPAddress ip)
        {
            string manPackage = "";
            string port = "";
            string[] items = null;
            // Fewer than six bytes leaves no room for the five-byte port plus a body.
            if (message.Length < 6)
            {
                // Only perform the most basic syntax check before spinning off a process
                onError(message);
                return;
            }
            // The first five bytes are the sender's port as zero-padded ASCII, so "08080" becomes
            // "8080". An all-zero field trims to "", which fails parsing below.
            port = Encoding.ASCII.GetString(message, 0, 5).TrimStart(new char[] { '0' });
            // The rest of the message is split into CRLF-separated fields. Empty lines are
            // dropped, so items[1] is the second non-empty line, which is not always the second
            // line.
            items = Encoding.ASCII.GetString(message, 5, message.Length - 5).Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
            if (items == null || items.Length < 2)
            {
                // Only perform the most basic syntax check before spinning off a process
                onError(message);
                return;
            }
            // Quotes and trailing backslashes are stripped first, so "\"x\\y.xml\\\"" becomes
            // x\y.xml and the next step keeps y.xml.
            manPackage = items[1].Trim().Replace("\"", "").TrimEnd('\\');
            // Only a manifest in the manifests folder is run: the sender names its file there
            manPackage = "C:\\Velrara\\DXUManifests\\" + manPackage.Substring(manPackage.LastIndexOfAny(new char[] { '\\', '/' }) + 1);
            int ip_port = -1;
            // A port field that isn't a number, including an all-zero one, makes DXU use port 80.
            if (!int.TryParse(port, out ip_port))
            {
                ip_port = 80;
            }
            string arguments = "-log \"C:\\Velrara\\DXUManifests\\DXUService.log\" -man \"" + manPackage + "\" -ip \"" + ip.ToString() + "\" -port \"" + ip_port + "\"";
            // The lookup runs for every message, so a DXU.exe installed while the service runs is
            // found on the next message.
            string fullDxuPath = findDxu();
            if (fullDxuPath == null)
            {
                _service.EventLog.WriteEntry("DXU.exe file not found", EventLogEntryType.Error);
                return;
            }
            ProcessStartInfo startInfo = new ProcessStartInfo(fullDxuPath);
            startInfo.Arguments = arguments;
            startInfo.UseShellExecute = false;
            startInfo.RedirectStandardError = true;
            startInfo.RedirectStandardInput = true;
            startInfo.RedirectStandardOutput = true;
            startInfo.CreateNoWindow = true;
            startInfo.ErrorDialog = false;
            startInfo.WindowStyle = ProcessWindowStyle.Hidden;
            // The process is not waited for or tracked, so every accepted message starts its own
            // DXU instance.
            Process.Start(startInfo);
        }

        /// <summary>
        /// Locate the DXU executable on the system. The executable will be found in one of three places: 
        /// 1. In the parent directory of the service executable (the developers choice)
        /// 2. In the directory specified by the registry
        /// 3. In the installation directory
        /// </summary>
        /// <returns></returns>
        private string findDxu()
        {
            // Default install behavior, also the developer path
            string fullPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            // ".." points to the parent of the service's own folder.
            fullPath = Path.Combine(fullPath, "..", "DXU.exe");

            if (File.Exists(fullPath))
            {
                return fullPath;
            }

            // Lack of access to the key only skips this step. Other exceptions reach the caller.
            try
            {
                RegistryKey key = Registry.LocalMachine.OpenSubKey(ServiceConsts.REG_BASE, false);
                if (key != null)
                {
                    fullPath = (string)key.GetValue("DXUHome", null);
                    key.Close();
                    if (fullPath != null)
                    {
                        fullPath = Path.Combine(fullPath, "DXU.exe");
                        if (File.Exists(fullPath))
                        {
                            return fullPath;
                        }
                    }
                }
            }
            catch (UnauthorizedAccessException)
            {
                // Is FINE
            }

            // Backup default
            String programFiles = "C:\\Program Files (x86)\\Velrara\\DXU\\DXU.exe";
            if (File.Exists(programFiles))
            {
                return programFiles;
            }

            return null;
        }

    }
}
