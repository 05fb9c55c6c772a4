/*
 * Runs DxuService.exe under mono-service, with a file-based Mono registry and event log inside a
 * temporary folder. It sends the service UDP datagrams on the port the registry names and checks
 * the arguments the service passes when it starts DXU.exe. DeployDatagramStartsDxuHeadless builds
 * the folder and a shell script named DXU.exe that records its arguments. It then calls RunService
 * twice, once with the port stored as an int and once as a string. RunService waits through
 * WaitFor, which polls IsListening or a file check and gives up after about thirty seconds.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace DXU.Tests
{
    /// <summary>The service's job as it runs here: DxuService.exe under mono-service, a recording DXU.exe beside it.</summary>
    public class ServiceTests
    {
        [Fact]
        public void DeployDatagramStartsDxuHeadless()
        {
            // A fresh folder for each run, so runs never share the registry, lock file or recorded
            // arguments.
            string dir = Path.Combine(Path.GetTempPath(), "dxusvc-" + Guid.NewGuid().ToString("N"));
            string svc = Path.Combine(dir, "svc");
            Directory.CreateDirectory(svc);
            File.Copy(Path.Combine(AppContext.BaseDirectory, "DxuService.exe"), Path.Combine(svc, "DxuService.exe"));
            // findDxu looks first at ..\DXU.exe beside the service's folder
            string recorded = Path.Combine(dir, "args.txt");
            string dxu = Path.Combine(dir, "DXU.exe");
            // The script writes one argument per line to a .tmp file and then renames it, so
            // args.txt appears whole and a File.Exists poll never reads a half-written list.
            File.WriteAllText(dxu, "#!/bin/sh\nfor a in \"$@\"; do echo \"$a\"; done > \"" + recorded + ".tmp\"\nmv \"" + recorded + ".tmp\" \"" + recorded + "\"\n");
            // Sets the script's Unix mode so the service can run it as a program.
            File.SetUnixFileMode(dxu, (UnixFileMode)0x1ED);

            try
            {
                // The port as the DWORD that DXU writes, and as a string an administrator may enter
                foreach (string type in new[] { "int", "string" })
                    RunService(dir, svc, type, recorded);
            }
            finally
            {
                // Runs even when an assertion fails, removing the copied service, the script and
                // the registry folder.
                Directory.Delete(dir, true);
            }
        }

        static void RunService(string dir, string svc, string type, string recorded)
        {
            // Each call gets its own port, so the int run and the string run do not meet on one
            // socket.
            int port = FreeUdpPort();
            // Mono's file registry keeps each key as a folder holding values.xml; this file is
            // rewritten on each call with the new type and port.
            string key = Path.Combine(dir, "reg", "LocalMachine", "software", "velrara", "dxu");
            Directory.CreateDirectory(key);
            File.WriteAllText(Path.Combine(key, "values.xml"),
                "<values><value name=\"ServicePort\" type=\"" + type + "\">" + port + "</value></values>");

            string lockFile = Path.Combine(dir, "svc.lock");
            // --no-daemon keeps mono-service in the foreground, -l names the lock file it writes
            // its process id into, and -d sets the working folder.
            var start = new ProcessStartInfo("mono-service",
                "--no-daemon -l:" + lockFile + " -d:" + svc + " " + Path.Combine(svc, "DxuService.exe"))
            { UseShellExecute = false };
            start.Environment["MONO_REGISTRY_PATH"] = Path.Combine(dir, "reg");
            start.Environment["MONO_EVENTLOG_TYPE"] = "local:" + Path.Combine(dir, "log");
            using (Process service = Process.Start(start))
            {
                // Starts as the launcher's id, so the finally block still has a process to kill if
                // the lock file was never read.
                int pid = service.Id;
                try
                {
                    Assert.True(WaitFor(() => IsListening(port)), "the service did not listen on the registry's " + type + " port");
                    // The service's own id comes from the lock file, because killing only the
                    // started process might not stop the service.
                    pid = int.Parse(File.ReadAllText(lockFile).Trim());

                    Send(port, "08080X\r\n\"C:\\Velrara\\DXUManifests\\pkg.man\\\"");
                    Assert.True(WaitFor(() => File.Exists(recorded)), "DXU.exe was not started");
                    Assert.Equal(new[] { "-log", @"C:\Velrara\DXUManifests\DXUService.log", "-man", @"C:\Velrara\DXUManifests\pkg.man",
                        "-ip", "127.0.0.1", "-port", "8080" }, File.ReadAllLines(recorded));
                    File.Delete(recorded);

                    Send(port, "0808");
                    // A missing file cannot be polled for, so the test waits a fixed 1.5 s before
                    // asserting that DXU was not started.
                    Thread.Sleep(1500);
                    Assert.False(File.Exists(recorded), "a short datagram started DXU");

                    // A manifest named in another folder is taken from the manifests folder
                    Send(port, "00081\r\nX\r\nD:\\Other\\other.man");
                    // A second start proves the short datagram did not stop the service.
                    Assert.True(WaitFor(() => File.Exists(recorded)), "the service stopped after a short datagram");
                    Assert.Equal(new[] { "-log", @"C:\Velrara\DXUManifests\DXUService.log", "-man", @"C:\Velrara\DXUManifests\other.man",
                        "-ip", "127.0.0.1", "-port", "81" }, File.ReadAllLines(recorded));
                    File.Delete(recorded);
                }
                finally
                {
                    // kill sends the default terminate signal; the wait for the port to close lets
                    // the next call start its service on a clean system.
                    Process.Start("kill", pid.ToString()).WaitForExit();
                    WaitFor(() => !IsListening(port));
                }
            }
        }

        static int FreeUdpPort()
        {
            // Binding to port 0 lets the OS choose a free port; the socket is closed on return, so
            // the port is free again for the service.
            using (var probe = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
                return ((IPEndPoint)probe.Client.LocalEndPoint).Port;
        }

        /// <summary>Read from the kernel's socket table, so the check never takes the port from the service.</summary>
        static bool IsListening(int port)
        {
            // /proc/net/udp shows ports as four upper-case hex digits after a colon, so 8080
            // appears as ":1F90 "; the trailing space stops a match on a longer field.
            return File.ReadAllText("/proc/net/udp").Contains(":" + port.ToString("X4") + " ");
        }

        static void Send(int port, string text)
        {
            using (var client = new UdpClient())
            {
                byte[] bytes = Encoding.ASCII.GetBytes(text);
                client.Send(bytes, bytes.Length, new IPEndPoint(IPAddress.Loopback, port));
            }
        }

        static bool WaitFor(Func<bool> condition)
        {
            // 150 tries with 200 ms pauses, about 30 s; one last check follows the loop, so a
            // condition met during the final sleep still counts.
            for (int i = 0; i < 150; i++)
            {
                if (condition()) return true;
                Thread.Sleep(200);
            }
            return condition();
        }
    }
}
