using System;
using Microsoft.Win32;

namespace ESSaverBase
{
    /// <summary>
    /// Windows' power settings.
    /// </summary>
    public class WinPowerSchema
    {
        private const string POWER_KEY = @"SYSTEM\CurrentControlSet\Control\Power";

        /// <summary>
        /// Sets Windows' switch for hibernation (HibernateEnabled, 1 or 0). Errors are logged,
        /// never thrown.
        /// </summary>
        public void EnableHibernate(bool enable)
        {
            try
            {
                using (RegistryKey powerKey = Registry.LocalMachine.CreateSubKey(POWER_KEY))
                {
                    powerKey.SetValue("HibernateEnabled", enable ? 1 : 0, RegistryValueKind.DWord);
                }
            }
            catch (Exception ex)
            {
                ErrorLogger.ErrorLogger logger = new ErrorLogger.ErrorLogger();
                logger.WriteToErrorLog(ex.Message, ex.StackTrace, "WinPowerSchema.EnableHibernate");
            }
        }
    }
}
