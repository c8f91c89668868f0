/*
 * Keeps an error log and a general log open for appending for the life of an instance. The
 * constructor restarts a file as empty once it exceeds 1,000,000 bytes and creates it when
 * missing, then opens one append-mode writer per file. AddErrorLog and AddLog stamp each entry
 * with the local date and time through the shared sLogFormat field, and they flush after writing.
 * An exception in the constructor is caught and leaves any writer not yet opened null. dispose
 * releases whichever writers exist.
 */
using System;
using System.IO;

namespace ZalteRo
{
    /// <summary>
    /// Owns two text logs under Logs\ in the application base directory, which is created when
    /// missing.
    /// </summary>
    public class ApplicationLogging
    {
        /// <summary>
        /// Holds the timestamp prefix set at the start of each AddErrorLog or AddLog call. The
        /// error path of AddErrorLog reuses the value that was set just before the write failed.
        /// </summary>
        String sLogFormat;

        private System.IO.StreamWriter ErrorWriter;
        private System.IO.StreamWriter LogWriter;
        public ApplicationLogging()
        {
            try
            {
                // CreateDirectory leaves an existing folder as it is, so every new instance can
                // run this step.
                Directory.CreateDirectory(System.AppDomain.CurrentDomain.BaseDirectory + "Logs");
                FileInfo ErrorFile = new FileInfo(System.AppDomain.CurrentDomain.BaseDirectory + "Logs\\ServiceErrorLogFile.txt");
                FileInfo LogFile = new FileInfo(System.AppDomain.CurrentDomain.BaseDirectory + "Logs\\ServiceLogFile.txt");
                if (ErrorFile.Exists)
                {
                    // For example, a log of 1,200,000 bytes is deleted and recreated empty, while
                    // one of 900,000 bytes is kept and appended to.
                    if (ErrorFile.Length > 1000000)
                    {
                        ErrorFile.Delete();
                        ErrorFile = null;
                        // Closing the handle that File.Create returns lets the StreamWriter below
                        // open the same file.
                        File.Create(System.AppDomain.CurrentDomain.BaseDirectory + "Logs\\ServiceErrorLogFile.txt").Close();
                    }
                }
                else
                {
                    ErrorFile = null;
                    // A missing file is created empty, so the writer below opens a file that
                    // exists.
                    File.Create(System.AppDomain.CurrentDomain.BaseDirectory + "Logs\\ServiceErrorLogFile.txt").Close();
                }
                if (LogFile.Exists)
                {
                    if (LogFile.Length > 1000000)
                    {
                        LogFile.Delete();
                        LogFile = null;
                        File.Create(System.AppDomain.CurrentDomain.BaseDirectory + "Logs\\ServiceLogFile.txt").Close();
                    }
                }
                else
                {
                    LogFile = null;
                    File.Create(System.AppDomain.CurrentDomain.BaseDirectory + "Logs\\ServiceLogFile.txt").Close();
                }
                // Both logs are appended to, so each new instance keeps the history below the size
                // limit.
                ErrorWriter = new System.IO.StreamWriter(System.AppDomain.CurrentDomain.BaseDirectory + "Logs\\ServiceErrorLogFile.txt", true);
                LogWriter = new System.IO.StreamWriter(System.AppDomain.CurrentDomain.BaseDirectory + "Logs\\ServiceLogFile.txt", true);
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// A writer that construction could not open is skipped.
        /// </summary>
        public void dispose()
        {
            ErrorWriter?.Dispose();
            ErrorWriter?.Close();
            LogWriter?.Dispose();
            LogWriter?.Close();
        }

        public void AddErrorLog(String sErrMsg)
        {
            try
            {
                sLogFormat = DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToLongTimeString() + " ==> ";
                // Each entry is the prefix, the message and an extra newline, so a blank line
                // separates entries. Flushing per entry puts it on disk without waiting for
                // dispose.
                ErrorWriter.WriteLine(sLogFormat + sErrMsg + "\n");
                ErrorWriter.Flush();
            }
            catch (Exception ex)
            {
                // A writer that construction could not open is opened here, in append mode, and the
                // entry is written to it; it stays open for the entries that follow.
                if (ErrorWriter == null)
                {
                    ErrorWriter = new System.IO.StreamWriter(System.AppDomain.CurrentDomain.BaseDirectory + "Logs\\ServiceErrorLogFile.txt", true);
                    ErrorWriter.WriteLine(sLogFormat + sErrMsg + "\n");
                    ErrorWriter.Flush();
                }
            }
        }

        public void AddLog(String LogMsg)
        {
            try
            {            
                sLogFormat = "TimeStamp : " + DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToLongTimeString() + " ==> ";
                LogWriter.WriteLine(sLogFormat + "\n");
                LogWriter.WriteLine("Message : " + LogMsg + "\n\n");
                LogWriter.WriteLine("\n");
                LogWriter.WriteLine("\n");
                LogWriter.Flush();
            }
            catch (Exception ex)
            {
                // Only a null writer is replaced here. The entry of this call is not written, and
                // later calls use the new writer.
                if (LogWriter == null)
                {
                    LogWriter = new System.IO.StreamWriter(System.AppDomain.CurrentDomain.BaseDirectory + "Logs\\ServiceLogFile.txt", true);
                    LogWriter.Flush();
                }
            }
        }

    }
}
