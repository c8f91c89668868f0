using System;
using System.Diagnostics;
using System.Windows.Forms;

namespace ralneVex
{
    static class Program
    {
        /// <summary>
        /// Matches by process name and full executable path, ignoring this process, so a copy run
        /// from another folder is not counted. The name is taken from the executable file, as the
        /// system names the other processes (Mono names its own process otherwise). A process in a
        /// different session or bitness, whose MainModule cannot be read, is not counted.
        /// </summary>
        public static bool IsAlreadyRunning()
        {
            Process curr = Process.GetCurrentProcess();
            string name = System.IO.Path.GetFileNameWithoutExtension(curr.MainModule.FileName);
            return Array.Exists(Process.GetProcessesByName(name), p =>
            {
                try { return (p.Id != curr.Id) && p.MainModule.FileName == curr.MainModule.FileName; }
                catch (System.ComponentModel.Win32Exception) { return false; }
            });
        }

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            // Is another instance running?
            if (IsAlreadyRunning())
            {
                // Notify and terminate
                MessageBox.Show("RenbeVex CMITech VDM Management Tool is already running", "RenbeVex CMITech VDM Management Tool");
                // Returns before any UI is set up, so the second copy exits after the message.
                return;
            }

            // Initialize the UI
            Application.EnableVisualStyles();
            // Must run before any window is created or Windows Forms throws.
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new melsanixSetupForm());
        }
    }
}
