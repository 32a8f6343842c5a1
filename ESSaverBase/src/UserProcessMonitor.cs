using System;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using ESSaverProcess;

namespace ESSaverBase
{
    /// <summary>
    /// Class to monitor and suspend processes not currently in use. 
    /// </summary>
    public class UserProcessMonitor
    {
        private readonly int Threshold;
        public int NumberOfSuspendedPrograms;
        public ActiveApplications activeApplications;
        /// <summary>
        /// The culture is read once for each instance. An absent value is meant to fall back to the
        /// "en-US" argument.
        /// </summary>
        private readonly string strCulture = RegistryReader.GetStringRegistryValue("CONFIGURATION", "Language", "en-US");
        private string ActiveWindow = string.Empty;

    [DllImport("user32.dll")]
        private static extern int GetForegroundWindow();

    [DllImport("user32.dll")]
        private static extern int GetWindowText(int hWnd, StringBuilder text, int count);

    [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr FindWindow(string strClassName, int nptWindowName);

        /// <summary>
        /// Class UserProcessMonitor constructor. 
        /// </summary>
        /// <param name="threshold">threshold in minutes before a process is suspended</param>
        public UserProcessMonitor (int threshold)
        {
            // This sets the culture of the constructing thread, so later formatting on that thread
            // changes for all code, not only for this object.
            Thread.CurrentThread.CurrentCulture = new CultureInfo(strCulture);
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(strCulture);  
            activeApplications = new ActiveApplications();
            // The threshold is stored in seconds so it can be compared with TotalSeconds. For
            // example, 5 minutes becomes 300.
            Threshold = threshold * 60;
        }

        /// <summary>
        /// Method to update and gather all relevant data and determine the state of each process
        /// </summary>
        public void Update()
        {
            // The foreground title must be read first, so that UpdateList compares the list
            // against this pass's window.
            GetActiveWindow();
            activeApplications.UpdateList (ActiveWindow);
        }

        /// <summary>
        /// Method to suspend programs with threshold already passed
        /// </summary>
        public void Suspend()
        {
            for (int i = 0; i < activeApplications.ApplicationList.Count; i++) 
            {
                // The test is strictly greater, so an application idle for exactly the threshold
                // is left alone. The counter grows once for each application that passes the
                // threshold, and again only after it has had the focus since.
                if ((DateTime.Now - activeApplications.ApplicationList[i].TimeOfLastFocus).TotalSeconds > Threshold) 
                {
                    activeApplications.SuspendProcess (activeApplications.ApplicationList[i].Pid);
                    if (activeApplications.ApplicationList[i].SuspendTime < activeApplications.ApplicationList[i].TimeOfLastFocus)
                    {
                        activeApplications.ApplicationList[i].SuspendTime = DateTime.Now;
                        NumberOfSuspendedPrograms++;
                    }
                }
            }            
        }

        /// <summary>
        /// Calculate active application energy savespace on currently running processes
        /// </summary>
        /// <returns>double with savings in kWh</returns>
        public double CalculateActiveApplicationSavings()
        {
            try
            {
                // Example: 3600 suspended seconds and 2 programs give 3600 * 2 * 1.7e-05 / 1000 =
                // 0.0001224 kWh.
                return activeApplications.TotalSuspendedSeconds * NumberOfSuspendedPrograms * 1.7e-05 / 1000;
            }
            catch (Exception exception)
            {
                 ErrorLogger.ErrorLogger errorLogger = new ErrorLogger.ErrorLogger();
                 errorLogger.WriteToErrorLog (exception.Message, exception.StackTrace, exception.InnerException + "UserProcessMonitor>Calculate idle processes");
            }
            return 0;
        }

        /// <summary>
        /// P/Invoke call to the user32.dll to check which window has the focus
        /// </summary>
        private void GetActiveWindow()
        {
            StringBuilder text = new StringBuilder (256);

            int hWnd = GetForegroundWindow();
            // When the foreground window has no title, the previous ActiveWindow is kept. Longer
            // titles are cut to 255 characters.
            if (GetWindowText (hWnd, text, 256) > 0)
            {
                 ActiveWindow = text.ToString();
            }            
        }
    }
}
