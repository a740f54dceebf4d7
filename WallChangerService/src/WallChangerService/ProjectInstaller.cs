/*
 * Registers the service with the install tool so that it runs as LocalSystem, starts
 * automatically, and uses the service name the service class sets. The constructor builds both
 * installers through LSInitializeComponent, which turns any exception into a false result. Dispose
 * frees the process-wide native owner and the component container before the base cleanup.
 */
using System.Configuration.Install;
using System.Runtime.ExceptionServices;

namespace WallChangerService {
    [System.ComponentModel.RunInstaller(true)]
    public class ProjectInstaller: System.Configuration.Install.Installer {
        private System.ComponentModel.Container components;

        private System.ServiceProcess.ServiceProcessInstaller serviceProcessInstaller;

        private System.ServiceProcess.ServiceInstaller serviceInstaller;

        public ProjectInstaller() {
            LSInitializeComponent();
        }

        private unsafe void FreeResources() {
            
            if (Module1.g_pLSOwner != null) {
                Module1.FreeLSOwner(Module1.g_pLSOwner);
            }
            
            // Reset after freeing so that a later Dispose, or the service, does not free the same
            // owner again.
            Module1.g_pLSOwner = null;
            
            if (components != null) {
                components.Dispose();
            }
        }

        private void InitializeComponent() {
            serviceProcessInstaller = new System.ServiceProcess.ServiceProcessInstaller();
            serviceInstaller = new System.ServiceProcess.ServiceInstaller();
            serviceProcessInstaller.Account = System.ServiceProcess.ServiceAccount.LocalSystem;
            serviceProcessInstaller.Password = null;
            serviceProcessInstaller.Username = null;
            serviceInstaller.Description = "Logon-Wallpapaper-Changer";
            serviceInstaller.DisplayName = "WallChangerService";
            serviceInstaller.ServiceName = "WallChangerServiceWinService";
            serviceInstaller.StartType = System.ServiceProcess.ServiceStartMode.Automatic;
            System.Configuration.Install.Installer[] installers = new System.Configuration.Install.Installer[2];
            installers[0] = this.serviceProcessInstaller;
            installers[1] = serviceInstaller;
            Installers.AddRange(installers);
        }

        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        public bool LSInitializeComponent() {
            bool bOk = true;
            try {
                InitializeComponent();
            }
            catch {
                bOk = false;
            }
            return bOk;
        }

        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        protected override void Dispose([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool disposing) {
            if (!disposing) {
                base.Dispose(false);
            } else {
                // The finally block disposes the base installer even if freeing the native
                // resources throws.
                try {
                    FreeResources();
                } finally {
                    base.Dispose(true);
                }
            }
        }
    }
}
