/*
 * Runs the adb executable as a hidden child process to list attached devices, set up TCP port
 * forwards, start the adb server and kill running adb processes. The executable is resolved once,
 * from the folder named by the VELRARA_ADB environment variable or else as bare "adb", and cached
 * for every later call. The calls that start adb wait up to five seconds for it, log any failure
 * and return an empty result or false instead of throwing. AdbDevices and AdbForward are
 * synchronized on the type, so they never run at the same time.
 */
using Dxu.Model;
using log4net;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Diagnostics;

namespace Dxu.Code
{
    public static class AdbHelper
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(AdbHelper));
        /// <summary>
        /// Null until ADB_Command is first read. After that it holds the resolved command for the
        /// life of the process, so later changes to VELRARA_ADB are not seen.
        /// </summary>
        private static string _adbCommand = null;

        /// <summary>
        /// Returns the quoted full path only when VELRARA_ADB names an existing folder that holds
        /// adb.exe. Every other case, including an exception while reading the variable or the file
        /// system, yields null.
        /// </summary>
        private static string VelraraADB_Command
        {
            get
            {
                try
                {

                    string VELRARA_ADB = Environment.GetEnvironmentVariable("VELRARA_ADB");
                    if (!String.IsNullOrWhiteSpace(VELRARA_ADB) && Directory.Exists(VELRARA_ADB))
                    {
                        string ADB_EXE_LOCATION = Path.Combine(VELRARA_ADB,"adb.exe");

                        if (File.Exists(ADB_EXE_LOCATION))
                        {
                            return "\"" + ADB_EXE_LOCATION + "\"";
                        }
                    }
                }
                catch (Exception ex)
                {
                    log.Error(ex);
                }
                return null;
                
            }
        }
        
        private static string ADB_Command
        {
            get
            {
                if (_adbCommand == null)
                {
                    // With shell execute off, a bare "adb" is left for the system to find on the
                    // search path.
                    _adbCommand = VelraraADB_Command ?? "adb";
                }
                return _adbCommand;
            }
        }

        /// <summary>
        /// A synchronized static method locks on the AdbHelper type, so this method and AdbForward
        /// exclude each other across threads. AdbStart and KillAdbDeamon take no such lock.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        internal static Dictionary<string, string> AdbDevices()
        {
            Dictionary<string, string> adbList = new Dictionary<string, string>();

            try
            {
               

                using (var p = new Process())
                {

                    p.StartInfo.FileName = ADB_Command;
                    p.StartInfo.Arguments = "devices";
                    p.StartInfo.UseShellExecute = false;
                    p.StartInfo.CreateNoWindow = true;
                    p.StartInfo.RedirectStandardOutput = true;
                    p.Start();

                    // All output is read before WaitForExit, because waiting first could stall if
                    // adb fills the redirected pipe. ReadToEnd blocks until adb closes its output,
                    // so the five-second wait only starts after that.
                    using (var reader = new StringReader(p.StandardOutput.ReadToEnd()))
                    {
                        string line = null;
                        while ((line = reader.ReadLine()) != null)
                        {
                            line = line.Trim();
                            // Header lines and adb's "* ..." status lines are skipped, and
                            // whitespace runs are collapsed so tabs and spaces split alike.
                            if (!String.IsNullOrWhiteSpace(line) && !line.Equals("adb devices") && !line.Equals("List of devices attached") && !line.StartsWith("*"))
                            {
                                line = Regex.Replace(line, @"\s+", " ");
                                string[] devices = line.Split(' ');
                                // Tokens are taken as serial/state pairs. "emulator-5554 device"
                                // adds key emulator-5554 with value device. A line with an odd
                                // token count, such as "abc device usb:1", is skipped whole. A
                                // repeated serial keeps its first state.
                                if ((devices != null) && devices.Length > 0 && devices.Length % 2 == 0)
                                {
                                    for (int i = 1; i < devices.Length; i += 2)
                                    {
                                        if (!String.IsNullOrWhiteSpace(devices[i - 1]) && !adbList.ContainsKey(devices[i - 1]))
                                        {
                                            adbList.Add(devices[i - 1], devices[i]);
                                        }
                                    }
                                }
                            }
                        }
                    }

                    p.WaitForExit(5000);
                    ProcessCleanUp(p);
                }
            }
            catch (Exception ex)
            {
                log.Error(ex);
            }

            return adbList;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        internal static bool AdbForward(String serialNo, int devicePort, int desktopPort)
        {
            log.Info("serialNo=" + serialNo + " devicePort=" + devicePort + " desktopPort=" + desktopPort);
            bool success = false;

            try
            {
                using (var p = new Process())
                {

                    p.StartInfo.FileName = ADB_Command;
                    // Quotes are stripped so the serial cannot end the quoted -s argument early,
                    // and null becomes empty. The desktop port is the local end, so desktopPort
                    // 8080 and devicePort 80 give "forward tcp:8080 tcp:80".
                    p.StartInfo.Arguments = string.Format("-s \"{0}\" forward tcp:{1} tcp:{2}", (serialNo ?? String.Empty).Replace("\"", String.Empty), desktopPort, devicePort);
                    p.StartInfo.UseShellExecute = false;
                    p.StartInfo.CreateNoWindow = true;
                    p.Start();

                    p.WaitForExit(5000);
                    // If adb has not exited within five seconds, ExitCode throws
                    // InvalidOperationException, and the catch below turns that into false.
                    success = p.ExitCode == 0;

                    if (!success)
                    {
                        log.Info("Command: " + p.StartInfo.FileName);
                        log.Info("Arguments: " + p.StartInfo.Arguments);
                        log.Info("exit code was " + p.ExitCode);
                    }



                    ProcessCleanUp(p);

                }
            }
            catch (Exception ex)
            {
                log.Error(ex);
                success = false;
            }

            log.Info("returning " + success.ToString());
            return success;
        }

        internal static bool AdbStart()
        {
            bool success = false;

            try
            {
                using (var p = new Process())
                {

                    p.StartInfo.FileName = ADB_Command;
                    p.StartInfo.Arguments = "start-server";
                    p.StartInfo.UseShellExecute = false;
                    p.StartInfo.CreateNoWindow = true;
                    p.Start();

                    p.WaitForExit(5000);

                    success = p.ExitCode == 0;

                    ProcessCleanUp(p);


                }
            }
            catch (Exception ex)
            {
                success = false;
                log.Error(ex);
            }

            if (!success) log.Warn("adb command failed to start");

            return success;
        }

        /// <summary>
        /// Kills every process named adb on the machine, not only those started here. A failure on
        /// one process is logged and the loop goes on.
        /// </summary>
        internal static void KillAdbDeamon()
        {
            try
            {
                foreach (Process process in Process.GetProcessesByName("adb"))
                {
                    try
                    {
                        process.Kill();
                        process.Close();
                        process.Dispose();
                    }
                    catch (Exception ex)
                    {
                        log.Error(ex);
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error(ex);
            }
        }

        /// <summary>
        /// The PID is logged before Close because Id can no longer be read afterwards. Exceptions
        /// are logged, so cleanup never throws to the caller.
        /// </summary>
        private static void ProcessCleanUp(Process process)
        {
            try
            {

                log.Debug("Cleaing process with PID = " + process.Id);
                process.Close();
            }
            catch (Exception ex)
            {
                log.Error(ex);
            }
        }
    }
}
