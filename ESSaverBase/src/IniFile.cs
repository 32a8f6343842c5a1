using System.Text;
using System.Runtime.InteropServices;
using ESSaverProcess;

namespace ESSaverBase {
    //IniFile voor Tekstdocument
    public class IniFile {
        /// <summary>
        /// Holds the path passed to the constructor.
        /// </summary>
        public string path; //public variables

        //If you are using .NET 2.0 or later, use P/Invoke signatures from the System.Runtime.InteropServices namespace. 
        //Please note that WritePrivateProfileString and GetPrivateProfileString are obsolete APIs. 
        //Instead, use Profile string functions. 
        //http://msdn.microsoft.com/en-us/library/aa944100.aspx
        [DllImport ("kernel32")]
        private static extern long WritePrivateProfileString(string section,
            string key,
            string val,
            string filePath);

        [DllImport ("kernel32")]
        private static extern int GetPrivateProfileString(string section,
            string key,
            string def,
            StringBuilder retVal,
            int size,
            string filePath);

        public IniFile(string INIPath) {
            path = INIPath;
        }

        /// <summary>
        /// Write Data to the registry
        /// </summary>
        /// <param name="Section"></param>
        /// Section Name
        /// 
        /// <param name="Key"></param>
        /// Key Name
        /// 
        /// <param name="Value"></param>
        /// Value Name
        /// 
        public void IniWriteValue(string Section, string Key, string Value) {
            // Values are written to the registry through RegistryAccess, with Section and Key
            // passed through unchanged.
            RegistryReader.SetStringRegistryValue (Section, Key, Value);
        }


        public void IniWriteValue(string Section, string Key, bool Value) {
            // Booleans are stored as the strings "1" and "0", which the bool overload of
            // IniReadValue reads back.
            if (Value) {
                RegistryReader.SetStringRegistryValue (Section, Key, "1");
            } else {
                RegistryReader.SetStringRegistryValue (Section, Key, "0");
            }
        }

        /// <summary>
        /// Read Data from the registry
        /// </summary>
        /// <param name="Section"></param>
        /// Section Name
        /// 
        /// <param name="Key"></param>
        /// Key Name
        /// 
        /// <returns></returns>
        /// 
        public string IniReadValue(string Section, string Key, string Default) {
            return RegistryReader.GetStringRegistryValue (Section, Key, Default);
        }

        public bool IniReadValue(string Section, string Key, bool Default) {
            // Only the exact string "1" reads as true. A missing value reads as Default.
            return (RegistryReader.GetStringRegistryValue (Section, Key, Default ? "1" : "0") == "1");
        }
    }
}
