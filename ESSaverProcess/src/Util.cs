/*
 * Adds, checks and removes values under the machine-wide Windows Run key, one value per name
 * holding a program path.
 */
using Microsoft.Win32;

namespace ESSaverProcess
{
    public class Util
    {
        private const string RUN_LOCATION = @"Software\Microsoft\Windows\CurrentVersion\Run";

        public static void SetAutoStart(string keyName,string assemblyLocation)
        {
            // CreateSubKey opens the key or creates it if it is missing. The value is written only
            // when a key comes back.
            using (RegistryKey regKey = Registry.LocalMachine.CreateSubKey(RUN_LOCATION))
                if(regKey != null) regKey.SetValue(keyName,assemblyLocation);
        }

        public static bool IsAutoStartEnabled(string keyName,string assemblyLocation)
        {
            using (RegistryKey regKey = Registry.LocalMachine.OpenSubKey(RUN_LOCATION))
            {
                if(regKey == null) return false;
                string val = (string) regKey.GetValue(keyName);
                if(val == null) return false;
                // Enabled only when the stored value equals assemblyLocation exactly, with case
                // and separators counting.
                return val == assemblyLocation;
            }
        }

        public static void UnSetAutoStart(string keyName)
        {
            using (RegistryKey regKey = Registry.LocalMachine.CreateSubKey(RUN_LOCATION))
                regKey.DeleteValue(keyName, false);
        }

    }
}
