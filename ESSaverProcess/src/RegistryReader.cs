using System;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Win32;


namespace ESSaverProcess
{
    /// <summary>
    /// This class is used for manipulating the ESSaver registry settings
    /// </summary>
    public class RegistryReader
    {
        private const string SOFTWARE_KEY = @"Software";
        private const string APPLICATION_NAME = "ESSaver";

        /// <summary>
        /// Method to get Registry settings
        /// </summary>
        /// <param name="key">ESSaver section</param>
        /// <param name="subkey">key</param>
        /// <param name="defaultValue">default value if not found</param>
        /// <returns>the found registry setting</returns>
        public static string GetStringRegistryValue(string key, string subkey, string defaultValue)
        {
            string ret = defaultValue;
            try
            {
                RegistryKey mainKey = Registry.CurrentUser.OpenSubKey(SOFTWARE_KEY, false).OpenSubKey(APPLICATION_NAME, false);
                RegistryKey secondaryKey = mainKey.OpenSubKey(key, false);

                // Little hacky way when subkey does not exist
                if (secondaryKey != null)
                {
                    string[] valueName = secondaryKey.GetValueNames();
                    foreach (string subs in valueName)
                    {
                        if (subs == subkey)
                        {
                            ret = (string) secondaryKey.GetValue(subs);
                        }
                    }
                }

                return ret;
            }
            catch (Exception ex)
            {
                ErrorLogger.ErrorLogger errorLog = new ErrorLogger.ErrorLogger();
                errorLog.WriteToErrorLog(ex.Message, ex.StackTrace, ex.InnerException + " ESSaver made an error reading the registry. Maybe the key wasn't there??");

                var er = new ESSaverRegistryException("ESSaver made an error reading the registry. Maybe the key wasn't there??");
                er.HelpLink = "http://www.energymonitor.example";
                return defaultValue;
            }
        }

        /// <summary>
        /// Method to set the registry settings
        /// </summary>
        /// <param name="key">section in ESSaver</param>
        /// <param name="subkey">the key</param>
        /// <param name="stringValue">value to set</param>
        public static void SetStringRegistryValue(string key, string subkey, string stringValue)
        {
            RegistryKey softwareKey = Registry.CurrentUser.OpenSubKey(SOFTWARE_KEY, true);
            RegistryKey mainKey = softwareKey.OpenSubKey(APPLICATION_NAME, true);
            if (mainKey != null)
            {
                RegistryKey secondaryKey = mainKey.CreateSubKey(key);
                if (secondaryKey != null)
                {
                    secondaryKey.SetValue(subkey, stringValue);
                }
            }
        }

        /// <summary>
        /// Reads a setting when running as a service; the service shares the same ESSaver settings.
        /// </summary>
        public static string GetStringRegistryValueService(string key, string subkey, string defaultValue)
        {
            return GetStringRegistryValue(key, subkey, defaultValue);
        }

        /// <summary>
        /// Writes a setting when running as a service; the service shares the same ESSaver settings.
        /// </summary>
        public static void SetStringRegistryValueService(string key, string subkey, string stringValue)
        {
            SetStringRegistryValue(key, subkey, stringValue);
        }

        #region --- CheckRegisteredPC ---

        /// <summary>
        /// Checks if the PC is registered.
        /// </summary>
        /// <returns>The result</returns>
        public bool CheckRegistered()
        {
            bool ret = false;

            RegistryKey software = Registry.CurrentUser.OpenSubKey(SOFTWARE_KEY, false);
            RegistryKey root = software.OpenSubKey("Classes", false);
            RegistryKey child = root.OpenSubKey(".fp", false);

            if (child != null)
            {
                string flag = child.GetValue("fp").ToString();
                var md5 = new MD5CryptoServiceProvider();
                ret = (flag == GenerateHash("essaver"));
            }

            return ret;
        }

        /// <summary>
        ///  Hash generator. We use it for license keys
        /// </summary>
        /// <param name="SourceText">source text we need to hash</param>
        //- Convert text to Unicode Bytes
        //- Use non-encryption MD5 Crypto hash provider
        //- Base64 Encode the resulting hash
        //----------------------------------
        private string GenerateHash(string SourceText)
        {
            //- Convert text to Unicode Bytes
            var Ue = new UnicodeEncoding();
            byte[] MessageBytes = Ue.GetBytes(SourceText);

            //- Compute hash from text
            var Hmac = new MD5CryptoServiceProvider();
            byte[] HashValue = Hmac.ComputeHash(MessageBytes);

            //- Base64 encode the computed hash
            string Base64 = Convert.ToBase64String(HashValue);

            return Base64;
        }
        #endregion //..CheckRegisteredPC
    }
}
