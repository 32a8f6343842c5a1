using System;
using System.IO;

namespace ESSaverBase
{
    /// <summary>
    /// The licence check.
    /// </summary>
    public class Crypt
    {
        /// <summary>
        /// True only when the licence file holds the hash of the key and the machine name, made as
        /// ESSaverSingleton.BuildPassword makes it. An empty key or an unreadable file gives false.
        /// </summary>
        public static bool RegistrationOK(string licenseFile, string key, string machineName)
        {
            try
            {
                if (string.IsNullOrEmpty(key))
                {
                    return false;
                }
                string expected = ESSaverSingleton.Instance.BuildPassword(key + machineName);
                return expected.Length > 0 && File.ReadAllText(licenseFile).Trim() == expected;
            }
            catch (Exception ex)
            {
                ErrorLogger.ErrorLogger logger = new ErrorLogger.ErrorLogger();
                logger.WriteToErrorLog(ex.Message, ex.StackTrace, "Crypt.RegistrationOK");
                return false;
            }
        }
    }
}
