/*
 * Reads and writes string values under HKEY_CURRENT_USER\Software\TimeManagement\<key>, where the
 * key argument names a subkey and subkey names the value.
 */
using System;
using Microsoft.Win32;
namespace LanroTra
{
    class GarlefenRegistryException : ApplicationException
    {
        public GarlefenRegistryException(string message)
            : base(message)
        {

        }
    }

    public class GarlefenRegistry
    {
        private const string SOFTWARE_KEY = "Software";
        private const string APPLICATION_NAME = "TimeManagement";

        public string GetStringRegistryValue(string key, string subkey, string defaultValue)
        {
            string ReturnStringValue = string.Empty;
            RegistryKey registryKey;
            try
            {
                // If the Software or TimeManagement key is missing, OpenSubKey returns null and
                // the chained call throws; the catch turns that into the default.
                registryKey = Registry.CurrentUser.OpenSubKey(SOFTWARE_KEY, false).OpenSubKey(APPLICATION_NAME, false).OpenSubKey(key, false);
                if (registryKey != null)
                {
                    string[] RegistryValues = registryKey.GetValueNames();
                    foreach (string EachRegistryValue in RegistryValues)
                    {
                        // Value names are compared exactly and case-sensitively. A non-string
                        // value fails the cast and also ends in the default.
                        if (EachRegistryValue == subkey)
                        {
                            ReturnStringValue = (string)registryKey.GetValue(EachRegistryValue);
                        }

                    }
                }

                // An empty stored string is treated the same as a missing one.
                if (ReturnStringValue.Length == 0)
                {
                    ReturnStringValue = defaultValue;
                }
                return ReturnStringValue;
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }

        public void SetStringRegistryValue(string key, string subkey, string stringValue)
        {
            Microsoft.Win32.RegistryKey registryKey;

            // Unlike the getter, this has no try block, so registry errors reach the caller.
            // TimeManagement must already exist, or nothing is written.
            RegistryKey SoftwareNode = Registry.CurrentUser.OpenSubKey(SOFTWARE_KEY, true).OpenSubKey(APPLICATION_NAME, true);

            if (SoftwareNode != null)
            {
                // CreateSubKey opens the key if it is present or creates it, and SetValue
                // overwrites any earlier value.
                registryKey = SoftwareNode.CreateSubKey(key);
                if (registryKey != null)
                {
                    registryKey.SetValue(subkey, stringValue);
                }
            }
        }
    }
}
