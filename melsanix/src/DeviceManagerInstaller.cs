/*
 * Installs the program as an automatically started Windows service running as LocalSystem, for
 * installer tools that honor RunInstaller. The constructor builds the two service installers and
 * tries to add a firewall rule, so the rule is attempted whenever the installer is created, on
 * install and uninstall alike. After installation, OnAfterInstall starts the service with a
 * -install argument if it is not running. Commit then starts it only if it is still stopped.
 * Uninstall stops the service before the base class removes it.
 */
using System;
using System.Collections;
using System.Configuration.Install;
using System.ServiceProcess;
using System.ComponentModel;
using System.Reflection;
using NetFwTypeLib;


namespace melsanix
{
	[RunInstaller(true)]
	public class DeviceManagerInstaller : System.Configuration.Install.Installer
	{
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// Holds the service name that the start, stop and firewall code all read back.
        /// </summary>
        private System.ServiceProcess.ServiceInstaller serviceInstaller;
        /// <summary>
        /// Sets the account the service process runs under; with LocalSystem, no user name or
        /// password is needed.
        /// </summary>
        private System.ServiceProcess.ServiceProcessInstaller serviceProcessInstaller;


        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.serviceInstaller = new System.ServiceProcess.ServiceInstaller();
            this.serviceProcessInstaller = new System.ServiceProcess.ServiceProcessInstaller();
            // 
            // serviceInstaller
            // 
            this.serviceInstaller.DelayedAutoStart = true;
            this.serviceInstaller.Description = "RenbeVex AADHAAR Biometric Capture Device API Wrapper for CMITech Devices";
            this.serviceInstaller.DisplayName = "RenbeVex VDM for CMITech Devices";
            this.serviceInstaller.ServiceName = "melsanix";
            this.serviceInstaller.StartType = System.ServiceProcess.ServiceStartMode.Automatic;
            // 
            // serviceProcessInstaller
            // 
            this.serviceProcessInstaller.Account = System.ServiceProcess.ServiceAccount.LocalSystem;
            this.serviceProcessInstaller.Password = null;
            this.serviceProcessInstaller.Username = null;
            // 
            // DeviceManagerInstaller
            // 
            this.Installers.AddRange(new System.Configuration.Install.Installer[] {
            this.serviceProcessInstaller,
            this.serviceInstaller});

        }
        #endregion
        public DeviceManagerInstaller()
        {
            // This call is required by the Designer.
            InitializeComponent();
            // Runs inside the constructor, before Install, Commit or Uninstall is called; a
            // failure here is only logged.
            FireWall();

        }
        public override void Install(IDictionary stateSaver)
        {
            Logger.WriteEntry(DateTime.Now.ToString() + ": DeviceManagerInstaller.Install");
            base.Install(stateSaver);
        }

        /// <summary>
        /// Looks the service up by name among the machine's services and does nothing if it is
        /// absent. A service in any state other than Running gets Start, with the single argument
        /// -install passed as its start arguments.
        /// </summary>
        protected override void OnAfterInstall(IDictionary savedState)
        {
            ServiceController service = null;
            ServiceController[] allServices = ServiceController.GetServices();
            for (int i = 0; i < allServices.Length; i++)
            {
                if (allServices[i].ServiceName == this.serviceInstaller.ServiceName)
                {
                    service = allServices[i];
                    break;
                }
            }
            if (service == null)
                return;
            if (service.Status != ServiceControllerStatus.Running)
            {
                string[] args = new string[1];
                args[0] = "-install";
                service.Start(args);
            }
        }
        /// <summary>
        /// Runs after base.Commit. If OnAfterInstall already started the service, its status is no
        /// longer Stopped, so StartService only logs that status.
        /// </summary>
        public override void Commit(IDictionary savedState)
        {
            Logger.WriteEntry(DateTime.Now.ToString() + ": DeviceManagerInstaller.Commit");
            base.Commit(savedState);
            this.StartService();
        }
        public override void Rollback(IDictionary savedState)
        {
            Logger.WriteEntry(DateTime.Now.ToString() + ": DeviceManagerInstaller.Rollback");
            base.Rollback(savedState);
        }
        /// <summary>
        /// The service is stopped before base.Uninstall removes its registration.
        /// </summary>
        public override void Uninstall(IDictionary savedState)
        {
            Logger.WriteEntry(DateTime.Now.ToString() + ": DeviceManagerInstaller.Uninstall");
            this.StopService();
            base.Uninstall(savedState);
        }

        /// <summary>
        /// Acts only when the status is Stopped; StartPending, Running and other states are left
        /// alone. A failed start, or the 30 second wait running out, is logged and not rethrown, so
        /// Commit still completes.
        /// </summary>
        private void StartService()
        {
            using (ServiceController service = new ServiceController())
            {
                service.ServiceName = this.serviceInstaller.ServiceName;
                Logger.WriteEntry(DateTime.Now.ToString() + ": The " + service.ServiceName + " service status is currently set to {0}", service.Status.ToString());

                if (service.Status == ServiceControllerStatus.Stopped)
                {
                    // Start the service if the current status is stopped.
                    Logger.WriteEntry(DateTime.Now.ToString() + ": Starting the " + service.ServiceName + " service...");
                    try
                    {
                        // Start the service, and wait until its status is "Running".
                        service.Start();
                        // A service that fails during its start never reports Running, so the
                        // wait gives up after 30 seconds.
                        service.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(30));

                        // Display the current service status.
                        Logger.WriteEntry(DateTime.Now.ToString() + ": The " + service.ServiceName + " service status is now set to {0}.", service.Status.ToString());
                    }
                    catch (Exception e) when (e is InvalidOperationException || e is System.ServiceProcess.TimeoutException)
                    {
                        Logger.WriteEntry(DateTime.Now.ToString() + ": Could not start the " + service.ServiceName + " service.");
                    }
                }
            }
        }
        /// <summary>
        /// Skips a service already Stopped or StopPending; every other state gets Stop.
        /// </summary>
        private void StopService()
        {
            using (ServiceController service = new ServiceController())
            {
                service.ServiceName = this.serviceInstaller.ServiceName;
                Logger.WriteEntry(DateTime.Now.ToString() + ": The " + service.ServiceName + " service status is currently set to {0}", service.Status.ToString());

                if (!(service.Status.Equals(ServiceControllerStatus.Stopped) ||
                    service.Status.Equals(ServiceControllerStatus.StopPending)))
                {
                    // Stop the service if its status is not set to "Stopped".
                    Logger.WriteEntry(DateTime.Now.ToString() + ": Stopping the " + service.ServiceName + " service...");
                    try
                    {
                        // Stop the service, and wait until its status is "Stopped".
                        service.Stop();
                        // This wait has no timeout, so Uninstall blocks until the service reports
                        // Stopped.
                        service.WaitForStatus(ServiceControllerStatus.Stopped);
                        // Reloads the status so the logged value is current.
                        service.Refresh();

                        // Display the current service status.
                        Logger.WriteEntry(DateTime.Now.ToString() + ": The " + service.ServiceName + " service status is now set to {0}.", service.Status.ToString());
                    }
                    catch (InvalidOperationException)
                    {
                        Logger.WriteEntry(DateTime.Now.ToString() + ": Could not stop the " + service.ServiceName + " service.");
                    }
                }
            }
        }
        /// <summary>
        /// Registers the executing assembly as an authorized application in the current firewall
        /// profile, open to the local subnet only.
        /// </summary>
        private void FireWall()
        {
            // Uses the Windows Firewall COM API through ProgIDs. Any exception, including one
            // thrown when a ProgID is not registered and CreateInstance receives null, is logged
            // and swallowed, so construction continues without the rule.
            try
            {
                Type tNetFwMgr = Type.GetTypeFromProgID("HNetCfg.FwMgr");
                INetFwMgr fwMgr = (INetFwMgr)Activator.CreateInstance(tNetFwMgr);

                Type tNetFwAuthApp = Type.GetTypeFromProgID("HNetCfg.FwAuthorizedApplication");
                INetFwAuthorizedApplication auth = (INetFwAuthorizedApplication)Activator.CreateInstance(tNetFwAuthApp);

                // The rule is named after the service.
                auth.Name = this.serviceInstaller.ServiceName;
                auth.Enabled = true;
                // Location is the file path of the assembly containing this installer, so the rule
                // applies to that file.
                auth.ProcessImageFileName = Assembly.GetExecutingAssembly().Location;
                auth.Scope = NET_FW_SCOPE_.NET_FW_SCOPE_LOCAL_SUBNET;

                // Adds the entry only to the firewall profile that is current at install time.
                fwMgr.LocalPolicy.CurrentProfile.AuthorizedApplications.Add(auth);
            }
            catch (Exception e)
            {
                Logger.WriteEntry(e.ToString());
            }
        }
	}
}
