/*
 * Appends entries to one text file per run, in a log folder beside the executable, and echoes
 * formatted entries to the console. The path is fixed once at type initialization from the start
 * time; a LogLevel of zero or less, or a failed folder creation, leaves it null and turns file
 * output off. Each write reopens the file in append mode under a lock on the path string.
 */
using System;
using System.IO;
using System.Windows.Forms;
using melsanix;

namespace melsanix
{
    internal static class Logger
    {
        private static readonly string logDir = Directory.GetParent(Application.ExecutablePath) + "\\log";
        private static readonly string logFile = LogFile();

        private static string LogFile() {
            if (DeviceManagerService.Settings.LogLevel > 0)
            {
                try
                {
                    Directory.CreateDirectory(logDir);
                }
                catch (Exception)
                {
                    return null;
                }
                return logDir + "\\log-" + DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss") + ".txt";
            }
            else
            {
                return null;
            }
        }

        public static void WriteEntry(string s, params object[] args)
        {
            WriteEntry(0, s, args);
        }

        public static void WriteEntry(int level, string s, params object[] args)
        {
            // Example: with LogLevel 2, entries at levels 0 and 1 are written and level 2 is not.
            if (logFile != null && level < DeviceManagerService.Settings.LogLevel)
            {
                lock (logFile)
                {
                    using (StreamWriter sw = new StreamWriter(logFile, true))
                    {
                        if (args != null)
                        {
                            sw.WriteLine(s, args);
                        }
                        else
                        {
                            sw.WriteLine(s);
                        }
                    }
                }
            }

            // Calls passing null args, such as WriteEntry(s, null), skip the console.
            if (args != null)
                Console.WriteLine(s, args);
        }
    }
}
