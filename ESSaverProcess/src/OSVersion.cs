/*
 * Builds a readable operating system label from Environment.OSVersion when an OSVersion is
 * constructed, with the revision number appended, and records the major version on NT-based
 * Windows. Versions it does not recognise get a fixed fallback label, so the string is never
 * empty.
 */
using System;
using System.ComponentModel;

namespace ESSaverProcess
{
    /// <summary>
    /// The sole purpose of this class is to determine the OS version
    /// </summary>
    [Description("The sole purpose of this class is to determine the OS version")]
    public class OSVersion
    {
        public string OSVersionString;
        /// <summary>
        /// This is set only on the Win32NT platform and stays 0 elsewhere; GetUsages uses it to
        /// choose which memory counter to read.
        /// </summary>
        public int OS_MajorVersion;

        /// <summary>
        /// Initializes a new instance of the OSVersion
        /// </summary>
        public OSVersion()
        {
            OSVersionString = GetVersionString();
        }

        private string GetVersionString()
        {
            OperatingSystem os = System.Environment.OSVersion;
            string operatingSystem = "";

            // On the Win32Windows platform, minor version 10 means Windows 98 and 90 means Me.
            if (os.Platform == System.PlatformID.Win32Windows)
            {
                if (os.Version.Minor == 10)
                    operatingSystem = "Windows 98";
                if (os.Version.Minor == 90)
                    operatingSystem = "Windows Me";
            }

            if (os.Platform == System.PlatformID.Win32NT)
            {
                if (os.Version.Major == 4)
                    operatingSystem = "Windows NT 4.0";
                // Major version 5 is split by minor version: 0, 1 and 2 give Windows 2000, XP and
                // Server 2003.
                if (os.Version.Major == 5)
                    switch (os.Version.Minor)
                    {
                        case 0:
                            operatingSystem = "Windows 2000";
                            break;
                        case 1:
                            operatingSystem = "Windows XP";
                            break;
                        case 2:
                            operatingSystem = "Windows Server 2003";
                            break;
                    }
                // Only 6.0 is named, so 6.1 and later end in the fallback label.
                if (os.Version.Major == 6 && os.Version.Minor == 0)
                    operatingSystem = "Vista/Win2008";

                OS_MajorVersion = os.Version.Major;
            }

            if (os.Platform == System.PlatformID.MacOSX)
            {
                // "Macintosh" remains only when the minor version is outside 0 to 2.
                operatingSystem = "Macintosh";
                switch (os.Version.Minor)
                {
                    case 0: operatingSystem = "OS X"; break;
                    case 1: operatingSystem = "OS X Snow Leopard"; break;
                    case 2: operatingSystem = "OS X "; break;
                    default: break;
                }
            }

            if (operatingSystem == "")
                operatingSystem = "Unbekannte Windows-Version";

            // For example, NT 5.1 with revision 0 gives "Windows XP, Revision 0".
            operatingSystem = operatingSystem + ", Revision " + os.Version.Revision.ToString();

            return operatingSystem;
        }
    }
}
