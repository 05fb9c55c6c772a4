/*
 * Runs the Windows service "DXUService", which hosts a DXUListener on a UDP port read from the
 * registry. OnStart reads the port and creates the listener, which starts its own receiving
 * thread. Pause and stop both call stop on that listener, and continue restarts it.
 */
using System.ComponentModel;
using System.ServiceProcess;
using System.Timers;
using Microsoft.Win32;

namespace DxuService
{
    public class DXUService : ServiceBase
    {
        DXUListener listener;
        private IContainer components;

        public DXUService()
        {
            InitializeComponent();
        }

        protected override void OnStart(string[] args)
        {
            listener = new DXUListener(this, ServicePort());
            base.OnStart(args);
        }

        protected override void OnPause()
        {
            listener.stop();
            base.OnPause();
        }

        protected override void OnContinue()
        {
            // The port is read from the registry again, so a port changed while the service was
            // paused takes effect here.
            listener.start(ServicePort());
            base.OnContinue();
        }

        protected override void OnStop()
        {
            listener.stop();
            base.OnStop();
        }

        /// <summary>
        /// The service can be configured to listen on another port, the registry stores
        /// this value.
        /// </summary>
        /// <returns>The port the service listens to</returns>
        private int ServicePort()
        {
            object port = null;
            try
            {
                RegistryKey key = Registry.LocalMachine.OpenSubKey(ServiceConsts.REG_BASE, false);
                if (key != null)
                {
                    // When the key exists but the value is missing, GetValue returns SERVICE_PORT
                    // (3454). When the key is missing, port stays null and the default is chosen
                    // below.
                    port = key.GetValue(ServiceConsts.REG_SERVICE_PORT, ServiceConsts.SERVICE_PORT);
                    key.Close();
                }
            }
            catch
            {
                // Any failure while reading the registry, such as being denied access, falls back
                // to port 3454.
                return ServiceConsts.SERVICE_PORT;
            }
            // A DWORD or a string value; anything that is no number leaves the default
            int value;
            // For example, a DWORD 5000 or the string "5000" gives 5000, while "abc" gives 3454.
            return (port != null && int.TryParse(port.ToString(), out value)) ? value : ServiceConsts.SERVICE_PORT;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new Container();
            ServiceName = "DXUService";
        }
    }
}
