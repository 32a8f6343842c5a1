/*
 * Appends error records to errlog.txt in an Errors folder, under a subdirectory of the user's
 * roaming application data folder. The constructors fix the base path and the subdirectory, which
 * defaults to "ESSaver". The four-argument write passes through to the three-argument one only
 * when its flag is true. Each write creates the folder if needed, removes an oversized log, and
 * appends a block with the title, message, stack trace and local time.
 */
using System;
using System.IO;


namespace ErrorLogger
{
    public class ErrorLogger
    {
        /// <summary>
        /// Resolved once per instance; every path built from it uses backslash separators, so paths
        /// assume Windows.
        /// </summary>
        private readonly string appDataPath;

        /// <summary>
        /// Not readonly, but only the constructors assign it; it names the folder between
        /// application data and Errors.
        /// </summary>
        private string LogDirectory;

        // Updated constructor to support ESSavers ability to have it's own sub-directory for error logging
        public ErrorLogger()
        {
            appDataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            LogDirectory = "ESSaver";
        }

        public ErrorLogger(string logDirectory)
        {
            appDataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            this.LogDirectory = logDirectory;
        }

        // Used the wrapper method to offer the ability for ESSaver to actually utilize the reporting options
        public void WriteToErrorLog(string msg, string stkTrace, string title, bool log)
        {
            // With log false nothing is written and no directory or file is touched.
            if (log)
            {
                WriteToErrorLog(msg, stkTrace, title);
            }
        }

        public void WriteToErrorLog(string msg, string stkTrace, string title)
        {
            // Every exception is swallowed here, so logging never throws to the caller.
            try
            {
                //insure that the directory exists
                //if it does not create it.
                if (!Directory.Exists(appDataPath + $"\\{LogDirectory}\\Errors\\"))
                {
                    Directory.CreateDirectory(appDataPath + $"\\{LogDirectory}\\Errors\\");
                }
                if (File.Exists(appDataPath + $"\\{LogDirectory}\\Errors\\errlog.txt"))
                {
                    FileInfo FI = new FileInfo(appDataPath + $"\\{LogDirectory}\\Errors\\errlog.txt");
                    // The threshold is 250,000,000 bytes; past it the current log is renamed and
                    // then deleted, so the append below starts a new file.
                    if (FI.Length > 250000000)
                    {
                        FileInfo fi = new FileInfo(appDataPath + $"\\{LogDirectory}\\Errors\\errlog.txt");
                        if (fi.Exists)
                        {
                            // Parts are concatenated without zero padding, so month 1 day 12 and
                            // month 11 day 2 both yield "112".
                            string name = DateTime.Now.Year.ToString() +
                                          DateTime.Now.Month.ToString() +
                                          DateTime.Now.Day.ToString() +
                                          DateTime.Now.Hour.ToString() +
                                          DateTime.Now.Minute.ToString();
                            fi.MoveTo(appDataPath + $"\\{LogDirectory}\\Errors\\" + name + "-errlog.txt");

                            try
                            {
                                File.Delete(appDataPath + $"\\{LogDirectory}\\Errors\\" + name + "-errlog.txt");
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                }
                // OpenOrCreate creates an empty errlog.txt if absent and leaves existing contents
                // unchanged.
                FileStream fs = new FileStream(appDataPath + $"\\{LogDirectory}\\Errors\\errlog.txt",
                    FileMode.OpenOrCreate,
                    FileAccess.ReadWrite);
                StreamWriter m_streamWriter = new StreamWriter(fs);
                m_streamWriter.Close();
                fs.Close();

                fs = new FileStream(appDataPath + $"\\{LogDirectory}\\Errors\\errlog.txt", FileMode.Append, FileAccess.Write);
                m_streamWriter = new StreamWriter(fs);
                // Each entry is five CRLF-terminated lines; the timestamp uses DateTime.Now in the
                // current culture's format.
                m_streamWriter.Write("Title: " + title + "\r\n");
                m_streamWriter.Write("Message: " + msg + "\r\n");
                m_streamWriter.Write("StackTrace: " + stkTrace + "\r\n");
                m_streamWriter.Write("Date/Time: " + DateTime.Now.ToString() + "\r\n");
                m_streamWriter.Write(
                    "===========================================================================================\r\n");
                m_streamWriter.Close();
                fs.Close();
            }
            catch (Exception)
            {
            }
        }
    }
}
