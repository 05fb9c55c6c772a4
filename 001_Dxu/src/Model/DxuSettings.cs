using System;
using System.Diagnostics;
using System.Globalization;
using System.Windows;
using DevExpress.Xpf.Core;
using Dxu.Model;
using Dxu.Properties;
using Microsoft.Win32;

using log4net;
using System.IO;
using Dxu.Code;
using Dxu.Utility;

namespace Dxu.Model
{
    /// <summary>
    /// Application settings
    /// </summary>
    public class DxuSettings : ICloneable
    {
        /// <summary>
        /// PC UDP Random Port generatd at Runtime never written to..
        /// </summary>
        public int PC_UDP_PRIMARY_PORT { get; set; }

        /// <summary>
        /// DEVICE UDP PORT used by the service..( assumes primary port is 3453, 3454, 3455, 3456 for any additional services )
        /// </summary>
        public int DEVICE_UDP_PRIMARY_PORT { get; set; }

        /// <summary>
        /// DEVICE HTTP PORT used by the services and controllers..( Assumes the HTTP Primary port always starts at 80, and any additional services are 81,82,83)
        /// </summary>
        public int DEVICE_HTTP_PRIMARY_PORT { get; set; }

        /// <summary>
        /// VNC PORT used currently only by controllers
        /// </summary>
        public int DEVICE_VNC_PRIMARY_PORT { get; set; }

        /// <summary>
        ///  Enabling the discovery manager will use a lot more network bandwidth, generally not needed except as a stopgap after a controller is unplugged, a service is restarted, or a timed connection occurs.
        ///  There is overhead associated from starting / stopping it frequently as well.
        /// </summary>
        public bool ENABLE_DISCOVERY_MANAGER { get; set; }

        /// <summary>
        /// Enables logging of the application
        /// </summary>
        public bool ENABLE_LOGGING { get; set; }

        /// <summary>
        /// Forces ENABLE_PROXY flag in DxuHelper
        /// </summary>
        public bool ENABLE_PROXY
        {
            // There is no storage of its own. Reads and writes go to the static
            // DxuHelper.EnableProxy, so every DxuSettings instance and every clone shares one
            // flag, and setting it on a clone changes the live value.
            get { return DxuHelper.EnableProxy; }
            set { DxuHelper.EnableProxy = value; }
        }

        /// <summary>
        /// Only used for Surelock 2.0 use when connecting to wireless networks, and the network is not visible to Wifi Radio.
        /// </summary>
        public bool SHOW_WIFI_WARNING { get; set; }

        /// <summary>
        /// File creator saves the last file save, upon start you intially see this file by default
        /// </summary>
        public string LAST_FILE_SAVED { get; set; }

        /// <summary>
        /// The default skin, is always LightGray..
        /// </summary>
        public string THEME_NAME { get { return Theme.LightGray.Name; } }

        /// <summary>
        /// File creator has a counter in case user just left file name missing or named file same as previous one
        /// </summary>
        public int LAST_FILE_NUMBER { get; set; }

        /// <summary>
        /// Wherever the user sets the language, Culture name is stored here
        /// </summary>
        public string LOCALE_NAME { get; set; }

        /// <summary>
        /// Surelock 2.0 flag
        /// </summary>
        public bool SURELOCK_EULA_ACCEPTED { get; set; }

        /// <summary>
        /// Surefox 1.0 flag
        /// </summary>
        public bool SUREFOX_EULA_ACCEPTED { get; set; }

        /// <summary>
        /// No value can be null or invalid.. these are the defaults used the first time you start the application..
        /// </summary>
        public DxuSettings()
        {
            // First-run defaults: the PC and device UDP ports both start at 3453, VNC at 5900 and
            // HTTP at 80.
            PC_UDP_PRIMARY_PORT = 3453;
            DEVICE_UDP_PRIMARY_PORT = 3453;
            DEVICE_VNC_PRIMARY_PORT = 5900;
            DEVICE_HTTP_PRIMARY_PORT = 80;
            ENABLE_DISCOVERY_MANAGER = false;
            ENABLE_LOGGING = false;
            SHOW_WIFI_WARNING = true;
            LOCALE_NAME = CultureInfo.GetCultureInfo("en-US").Name;
        }

        /// <summary>
        /// The constructor runs before the initializer, so any property not listed here keeps its
        /// constructor default in the copy rather than this instance's value. ENABLE_PROXY needs no
        /// copy because it is shared static state.
        /// </summary>
        public DxuSettings clone()
        {
            return new DxuSettings()
            {
                PC_UDP_PRIMARY_PORT = this.PC_UDP_PRIMARY_PORT,
                DEVICE_UDP_PRIMARY_PORT = this.DEVICE_UDP_PRIMARY_PORT,
                DEVICE_HTTP_PRIMARY_PORT = this.DEVICE_HTTP_PRIMARY_PORT,
                DEVICE_VNC_PRIMARY_PORT = this.DEVICE_VNC_PRIMARY_PORT,
                ENABLE_DISCOVERY_MANAGER = this.ENABLE_DISCOVERY_MANAGER,
                ENABLE_LOGGING = this.ENABLE_LOGGING,
                LOCALE_NAME = this.LOCALE_NAME,
                LAST_FILE_SAVED = this.LAST_FILE_SAVED,
                LAST_FILE_NUMBER = this.LAST_FILE_NUMBER,
                SURELOCK_EULA_ACCEPTED = this.SURELOCK_EULA_ACCEPTED,
                SUREFOX_EULA_ACCEPTED = this.SUREFOX_EULA_ACCEPTED,
                SHOW_WIFI_WARNING = this.SHOW_WIFI_WARNING,
                

            };
        }



        /// <summary>
        /// ICloneable form of clone(), returning the same copy typed as object.
        /// </summary>
        public object Clone()
        {
            return this.clone();
        }


        private static readonly ILog log = LogManager.GetLogger(typeof(DxuSettings));


        /// <summary>
        /// Currently we don't have the ability to change the Service port via the UI.  The default port is 3453.
        /// </summary>
        /// <returns></returns>
        public static int ServicePort()
        {
            // Nothing is cached here; every call reads DxuHelper.ServicePort.
            return DxuHelper.ServicePort;
        }

        /// <summary>
        /// Registry change.. will request elevation..
        /// </summary>
        /// <param name="port"></param>
        public static void SetServicePort(int port)
        {
            try{//first try the regular addKeyValue
                // Writing under HKLM needs administrator rights. Without them CreateSubKey either
                // throws UnauthorizedAccessException or yields null, and both outcomes lead to the
                // elevated relaunch below.
                RegistryKey regKey = Registry.LocalMachine.CreateSubKey("SOFTWARE\\Velrara\\DXU");
                if (regKey != null)
                {
                    // An int is stored as a DWORD value.
                    regKey.SetValue("ServicePort", port);
                    regKey.Close();
                }
                else
                {
                    //if regKey == null then we didnt have access and a new registry key wasnt created so run the "Admin" version to re-open this application and update the registry out of the UAC
                    SetServicePortAdmin(port);
                }
            }
            catch (UnauthorizedAccessException)
            {

                //along new users that dont have admin rights, or administrators that have UAC on
                SetServicePortAdmin(port);
            }
            catch (Exception ex)
            {
                // Any other failure is only logged; the stored port is left as it was and the
                // caller is not told.
                log.Error(ex);
            }
        }

        /// <summary>
        /// restarts the application just to update registry key, will show in Windows TaskManager, if you kill,
        /// you avoid the UAC prompt it likely has the default service port.. ( somewhat of a hack port.. )
        /// </summary>
        /// <param name="port"></param>
        static void SetServicePortAdmin(int port)
        {
            // Relaunches this executable with the port on the command line, e.g. port 8080 gives
            // "-set-service-port 8080".
            ProcessStartInfo pi = new ProcessStartInfo(System.Windows.Forms.Application.ExecutablePath);
            pi.Arguments = "-set-service-port " + port;
            // The "runas" verb only takes effect with UseShellExecute true, and it raises the UAC
            // prompt. A declined prompt makes Process.Start throw Win32Exception.
            pi.UseShellExecute = true;
            pi.Verb = "runas";
            pi.CreateNoWindow = true;
            pi.ErrorDialog = false;
            pi.WindowStyle = ProcessWindowStyle.Hidden;
            // The method does not wait for the elevated process, so a read straight after it
            // returns can still see the old port. A declined prompt is only logged.
            try
            {
                Process.Start(pi);
            }
            catch (System.ComponentModel.Win32Exception ex)
            {
                log.Error(ex);
            }
            return;

        }
       
    }
}
