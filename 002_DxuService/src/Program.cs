/*
 * Acts as the entry point in two modes. When run from a console it treats its arguments as a
 * command to install, uninstall, stop or start the "DXUService" service. Otherwise it hands a
 * DXUService to the service control manager.
 */
using System;
using System.Linq;
using System.ServiceProcess;
using System.Reflection;
using System.Configuration.Install;

namespace DxuService
{
    static class Program
    {
        /// <summary>
        /// Main method of the service. Also allows the installed service to be installed or uninstalled
        /// via a console. 
        /// </summary>
        /// <param name="args"></param>
        public static void Main(string[] args)
        {
            if (Environment.UserInteractive)
            {
                // string.Concat joins the arguments with no separator, so only a single argument
                // matches a case; "--install" followed by "x" becomes "--installx" and does
                // nothing.
                string parameter = string.Concat(args);
                try
                {
                    switch (parameter)
                    {
                        case "--install":
                            // InstallHelper runs the installers in this assembly that are marked
                            // RunInstaller, which registers the service described by
                            // ProjectInstaller.
                            ManagedInstallerClass.InstallHelper(new string[] { Assembly.GetExecutingAssembly().Location });
                            break;
                        case "--uninstall":
                            ServiceController uninstallService = new ServiceController();
                            uninstallService.ServiceName = "DXUService";
                            if (uninstallService.Status == ServiceControllerStatus.Running)
                            {
                                // Stop only sends the request and does not wait for the service to
                                // reach Stopped before the uninstall below runs.
                                uninstallService.Stop();
                            }
                            // The "/u" switch makes InstallHelper run the same installers in
                            // uninstall mode.
                            ManagedInstallerClass.InstallHelper(new string[] { "/u", Assembly.GetExecutingAssembly().Location });
                            break;
                        case "--stop":
                            ServiceController stopService = new ServiceController();
                            stopService.ServiceName = "DXUService";
                            if (stopService.Status == ServiceControllerStatus.Running)
                            {
                                stopService.Stop();
                            }
                            break;
                        case "--start":
                            ServiceController startService = new ServiceController();
                            startService.ServiceName = "DXUService";
                            if (startService.Status == ServiceControllerStatus.Paused || startService.Status == ServiceControllerStatus.Stopped)
                            {
                                startService.Start();
                            }
                            break;
                        // An empty or unknown command does nothing and exits quietly.
                        default:
                            break;
                    }
                }
                catch (Exception exception)
                {
                    // Errors such as an unknown service name or missing rights end up here. Only
                    // the stack trace is printed, and Main then returns normally.
                    System.Console.Error.WriteLine(exception.StackTrace);
                }
            }
            else
            {
                ServiceBase[] ServicesToRun = new ServiceBase[] 
                    { 
                        new DXUService() 
                    };
                // Run blocks until the service control manager stops every service in the array.
                ServiceBase.Run(ServicesToRun);
            }
        }
    }
}
