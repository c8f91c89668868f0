/*
 * Writes timestamped entries to an error log and a general log in a Logs folder under the
 * application base directory, and echoes each entry to the console in a color chosen per log kind.
 * The constructor must run first. It recreates any log file larger than 1,000,000 bytes as an
 * empty file, opens an appending writer on each file, and gets the console output handle.
 * AddErrorLog and AddLog each set the console text attribute, rebuild the shared prefix in
 * sLogFormat, write and flush their file, then print the entry.
 */
using System;
using System.IO;

namespace MelvoTra
{
    public class ApplicationLogging
    {
        private string sLogFormat;
        private StreamWriter ErrorWriter;
        private StreamWriter LogWriter;
        /// <summary>
        /// Standard-output selector for GetStdHandle; unchecked lets the constant -11 be cast to
        /// uint, which C# otherwise rejects at compile time.
        /// </summary>
        private uint STD_OUTPUT_HANDLE = unchecked((uint)-11);
        private IntPtr hConsole;

        public ApplicationLogging()
        {
            /* Make enrty in application logfile. */
            try
            {

                // A missing Logs directory is created. Should a file still fail to open, the empty
                // catch leaves both writers null, and the log methods report the failure only on
                // the console.
                Directory.CreateDirectory(AppDomain.CurrentDomain.BaseDirectory + "Logs");
                // FileInfo reads the file's state when first queried, so Exists and Length below
                // describe the file as found at startup.
                FileInfo ErrfileTempInfo = new FileInfo(AppDomain.CurrentDomain.BaseDirectory + @"Logs\ConsoleErrorLogFile.txt");
                FileInfo LogfileTempInfo = new FileInfo(AppDomain.CurrentDomain.BaseDirectory + @"Logs\ConsoleLogFile.txt");

                if (ErrfileTempInfo.Exists)
                {
                    // Only a file strictly over the limit is reset: a 1,000,001-byte file is
                    // deleted and recreated empty, while a file of exactly 1,000,000 bytes is
                    // kept.
                    if (ErrfileTempInfo.Length > 1000000)
                    {
                        ErrfileTempInfo.Delete();
                        ErrfileTempInfo = null;
                        File.Create(AppDomain.CurrentDomain.BaseDirectory + @"Logs\ConsoleErrorLogFile.txt").Close();
                    }
                }
                else
                {
                    ErrfileTempInfo = null;
                    File.Create(AppDomain.CurrentDomain.BaseDirectory + @"Logs\ConsoleErrorLogFile.txt").Close();
                }
                if (LogfileTempInfo.Exists)
                {
                    if (LogfileTempInfo.Length > 1000000)
                    {
                        LogfileTempInfo.Delete();
                        File.Create(AppDomain.CurrentDomain.BaseDirectory + @"Logs\ConsoleLogFile.txt").Close();
                    }
                }
                else
                {
                    File.Create(AppDomain.CurrentDomain.BaseDirectory + @"Logs\ConsoleLogFile.txt").Close();
                }
                // Both files are appended to, so each start keeps the entries below the size limit.
                ErrorWriter = new StreamWriter(AppDomain.CurrentDomain.BaseDirectory + @"Logs\ConsoleErrorLogFile.txt", true);
                LogWriter = new StreamWriter(AppDomain.CurrentDomain.BaseDirectory + @"Logs\ConsoleLogFile.txt", true);
                hConsole = Program.GetStdHandle(STD_OUTPUT_HANDLE);
            }
            catch (Exception)
            {
            }
        }
        /* Add Error logs*/
        public void AddErrorLog(string sErrMsg)
        {
            try
            {
                // The attribute stays in effect after the call, so later console output keeps this
                // color until the attribute is set again.
                Program.SetConsoleTextAttribute(hConsole, 12);
                sLogFormat = DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToLongTimeString() + " ==> ";
                /* Setting Log Format for Log File. */
                ErrorWriter.WriteLine(sLogFormat + sErrMsg + "\n");
                // Flushing each entry puts it on disk at once, since this class never closes the
                // writer.
                ErrorWriter.Flush();
                Console.WriteLine(sLogFormat + sErrMsg + "\n");
            }
            catch (Exception ex)
            {
                // A null writer means the constructor failed; opening it here lets a later call
                // write, while this entry shows up only in the console message below.
                if (ErrorWriter == null)
                {
                    ErrorWriter = new StreamWriter(AppDomain.CurrentDomain.BaseDirectory + @"Logs\ConsoleErrorLogFile.txt", true);
                }
                Console.WriteLine("Error While Writting Error Log in Error Log File :" + ex.Message);
            }
        }
        public void AddLog(string LogMsg)
        {
            try
            {
                Program.SetConsoleTextAttribute(hConsole, 10);
                sLogFormat = "TimeStamp : " + DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToLongTimeString() + " ==> ";
                /* Setting Log Format for Log File. */
                LogWriter.WriteLine(sLogFormat +"\n");
                LogWriter.WriteLine("Message : " + LogMsg + "\n\n");
                LogWriter.WriteLine("\n");
                LogWriter.WriteLine("\n");
                LogWriter.Flush();
                Console.WriteLine(sLogFormat + LogMsg + "\n");
                
            }
            catch (Exception ex)
            {
                    if (LogWriter == null)
                    {
                        LogWriter = new StreamWriter(AppDomain.CurrentDomain.BaseDirectory + @"Logs\ConsoleLogFile.txt", true);
                    }
                    Console.WriteLine("Error While Writing Log in Log File : " + ex.Message);
            }
        }
    }
}
