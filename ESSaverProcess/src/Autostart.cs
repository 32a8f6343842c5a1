/*
 * Registers this program in the machine-wide Windows Run key at most once. A per-user registry
 * flag remembers that the registration succeeded. SetAutoStart builds the path from the running
 * assembly's directory, passes it to Util.SetAutoStart and then sets the flag.
 */
using System;
using System.ComponentModel;
using ESSaverProcess;

namespace ESSaverProcess
{
    /// <summary>
    /// The purpose of this class is to make ESSaverPUE autostart after install..
    /// </summary>
    [Description("The purpose of this class is to make ESSaverPUE autostart after install..")]
    public class Autostart
    {
        /// <summary>
        /// Autostart
        /// </summary>
        /// <param name="applicationName"></param>
        public void SetAutoStart(string applicationName)
        {

            // A missing value reads as "0", so a fresh install registers the program. Once the
            // flag is "1", later calls do nothing.
            if (RegistryReader.GetStringRegistryValue("CONFIGURATION", "Autostartmonitor", "0") == "0")
            {
                string pathname = GetESSaverDirectory();
                try
                {
                    Util.SetAutoStart("ESSaverPUE", pathname + applicationName);
                    // The flag is set only after the Run entry call returns. If that call throws,
                    // the flag stays "0" and the next call tries again.
                    RegistryReader.SetStringRegistryValue("CONFIGURATION", "Autostartmonitor", "1");
                }
                catch (Exception ex)
                {
                    ErrorLogger.ErrorLogger errorLog = new ErrorLogger.ErrorLogger();
                    errorLog.WriteToErrorLog(ex.Message, ex.StackTrace, ex.InnerException + "SetAutoStart");
                }
            }
        }

        private string GetESSaverDirectory()
        {
            string fileLocationName = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase);
            fileLocationName = fileLocationName.Substring(6); // remove leading 'file:\'
            return fileLocationName;
        }

    }
}
