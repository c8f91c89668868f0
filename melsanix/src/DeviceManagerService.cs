using System;
using System.ServiceProcess;
using System.Security;
using System.Windows.Forms;
using System.Management;
using Microsoft.Win32;
using UidEnrollPoC;
using System.Xml.Serialization;
using System.Diagnostics;


namespace melsanix
{
    public partial class DeviceManagerService : ServiceBase
    {
        internal static Properties.Settings Settings = new Properties.Settings();

        public DeviceManagerService()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Kills any process named melsanix_console, and any other process running the same
        /// executable file, before connecting, so only one of them talks to the device manager.
        /// </summary>
        protected override void OnStart(string[] args)
        {
            // kill previous instances of the program, this includes console and service

            Process[] processList =
          System.Diagnostics.Process.GetProcesses();
            foreach (Process process in processList)
            {
                if (process.ProcessName.Equals("melsanix_console"))
                {
                    process.Kill();
                    Logger.WriteEntry(DateTime.Now.ToString() + "melsanix_console found running and it is killed", null);
                }
            }

            var currentProcess = System.Diagnostics.Process.GetCurrentProcess();
            var all = System.Diagnostics.Process.GetProcessesByName(currentProcess.ProcessName);
            foreach (var process in all)
            {
                // MainModule throws for processes this account cannot inspect; those are left
                // running.
                try
                {
                    if (process.Id != currentProcess.Id &&
                      process.MainModule.FileName == currentProcess.MainModule.FileName)
                    {
                        process.Kill();
                    }
                }
                catch (System.ComponentModel.Win32Exception)
                {
                }
            }

            Logger.WriteEntry(DateTime.Now.ToString() + ": DeviceManagerService.OnStart", null);
            // The connection is made only after competing copies have been killed.
            dm.Connect();
        }

        protected override void OnStop()
        {
            Logger.WriteEntry(DateTime.Now.ToString() + ": DeviceManagerService.OnStop", null);
            dm.Disconnect();
        }
    }

}
