/*
 * Registers the service with Windows at install time, running it automatically under the
 * LocalSystem account. The service name, display name and description are read from the
 * appSettings of the assembly's own configuration file.
 */
using System.Configuration.Install;
using System.ServiceProcess;

namespace CyriLix
{
    [System.ComponentModel.RunInstaller(true)]
    public class ProjectInstaller : Installer
    {
        private ServiceProcessInstaller serviceProcessInstaller1;
        private ServiceInstaller serviceInstaller1;
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        public ProjectInstaller()
        {
            InitializeComponent();
        }
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        void InitializeComponent()
        {
            this.Installers.Clear();
            this.serviceProcessInstaller1 = new ServiceProcessInstaller();
            this.serviceInstaller1 = new ServiceInstaller();

            serviceInstaller1.ServiceName = GetServiceNameAppConfig("ServiceName");
            serviceInstaller1.DisplayName = GetServiceNameAppConfig("ServiceDisplayName");
            serviceInstaller1.Description = GetServiceNameAppConfig("ServiceDesc");

            serviceInstaller1.StartType = ServiceStartMode.Automatic;

            Installers.Add(serviceInstaller1);

            this.serviceProcessInstaller1.Account = System.ServiceProcess.ServiceAccount.LocalSystem;
            this.serviceProcessInstaller1.Username = null;
            this.serviceProcessInstaller1.Password = null;
            Installers.Add(serviceProcessInstaller1);
        }
        public string GetServiceNameAppConfig(string settingName)
        {
            // The file opened is the config that sits beside this assembly, not the installer
            // host's. A missing key yields a null setting, so reading Value throws and the install
            // fails.
            System.Configuration.Configuration config = System.Configuration.ConfigurationManager.OpenExeConfiguration(System.Reflection.Assembly.GetAssembly(typeof(ProjectInstaller)).Location);
            return config.AppSettings.Settings[settingName].Value;
        }
    }
}
