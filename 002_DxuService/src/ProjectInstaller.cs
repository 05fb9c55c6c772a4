/*
 * Picked up by InstallHelper through RunInstaller(true), this registers "DXUService" to run as
 * LocalSystem and start automatically. Its ServiceName matches the name that Program and
 * DXUService use.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;

namespace DxuService
{
    [RunInstaller(true)]
    public class ProjectInstaller : System.Configuration.Install.Installer
    {
        private IContainer components;
        private ServiceProcessInstaller DXUServiceProcessInstaller;
        private ServiceInstaller DXUServiceInstaller;

        public ProjectInstaller()
        {
            InitializeComponent();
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
            DXUServiceProcessInstaller = new ServiceProcessInstaller();
            DXUServiceInstaller = new ServiceInstaller();
            DXUServiceProcessInstaller.Account = ServiceAccount.LocalSystem;
            DXUServiceProcessInstaller.Password = null;
            DXUServiceProcessInstaller.Username = null;
            DXUServiceInstaller.Description = "DXU Uses this to configure velrara devices";
            DXUServiceInstaller.DisplayName = "DXU Service";
            DXUServiceInstaller.ServiceName = "DXUService";
            DXUServiceInstaller.StartType = ServiceStartMode.Automatic;
            Installers.AddRange(new System.Configuration.Install.Installer[] { DXUServiceProcessInstaller, DXUServiceInstaller });
        }
    }
}
