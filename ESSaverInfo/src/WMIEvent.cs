/*
 * Reads hardware descriptions from WMI through one lazily created instance. The three name getters
 * share ReadFirstValue, which queries a whole WMI class, returns the named property of the first
 * object found, and leaves the trimming to its callers. GetComputerType instead walks every
 * chassis code of every enclosure. Any failure is written to the error log and becomes an empty
 * string, so callers get an empty answer rather than an exception.
 */
using System;
using System.Management;
using ESSaverBase;

namespace ESSaverInfo
{
    /// <summary>
    /// Detects the hardware through WMI: CPU, memory, video controller and the kind of computer.
    /// </summary>
    public sealed class WMIEvent
    {
        private static WMIEvent _instance;

        private WMIEvent()
        {
        }

        public static WMIEvent Instance
        {
            get { return _instance ?? (_instance = new WMIEvent()); }
        }

        public string GetCPUName()
        {
            // ReadFirstValue never returns null, because Convert.ToString turns a null property
            // into an empty string, so Trim is always safe here.
            return ReadFirstValue("Win32_Processor", "Name").Trim();
        }

        public string GetMemoryDeviceName()
        {
            return ReadFirstValue("Win32_PhysicalMemory", "Name").Trim();
        }

        public string GetVideoController()
        {
            return ReadFirstValue("Win32_VideoController", "Name").Trim();
        }

        /// <summary>
        /// The portable chassis kinds give ESSaverSingleton.LaptopMobile, all others
        /// ESSaverSingleton.Desktop; an error gives an empty string.
        /// </summary>
        public string GetComputerType()
        {
            try
            {
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("select * from Win32_SystemEnclosure"))
                {
                    foreach (ManagementObject enclosure in searcher.Get())
                    {
                        // A null ChassisTypes value makes this loop throw, which the catch turns
                        // into an empty string rather than Desktop.
                        foreach (ushort chassis in (ushort[])enclosure["ChassisTypes"])
                        {
                            switch ((ESSaverSingleton.ChassisTypes)chassis)
                            {
                                case ESSaverSingleton.ChassisTypes.Portable:
                                case ESSaverSingleton.ChassisTypes.Laptop:
                                case ESSaverSingleton.ChassisTypes.Notebook:
                                case ESSaverSingleton.ChassisTypes.Handheld:
                                case ESSaverSingleton.ChassisTypes.SubNotebook:
                                    // The first portable code found decides the result, whatever
                                    // codes follow it or later enclosures list.
                                    return ESSaverSingleton.LaptopMobile;
                            }
                        }
                    }
                }
                // This is reached when no enclosure lists a portable code, including when the
                // query returns no objects at all.
                return ESSaverSingleton.Desktop;
            }
            catch (Exception ex)
            {
                ErrorLogger.ErrorLogger logger = new ErrorLogger.ErrorLogger();
                logger.WriteToErrorLog(ex.Message, ex.StackTrace, "WMIEvent.GetComputerType");
                return string.Empty;
            }
        }

        /// <summary>
        /// The property of the first object of a WMI class; an empty string when there is none.
        /// </summary>
        private string ReadFirstValue(string wmiClass, string property)
        {
            try
            {
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("select * from " + wmiClass))
                {
                    foreach (ManagementObject item in searcher.Get())
                    {
                        // Returning from inside the loop reads only the first object, so on a
                        // machine with two video controllers only the first enumerated one is
                        // named.
                        return Convert.ToString(item[property]);
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLogger.ErrorLogger logger = new ErrorLogger.ErrorLogger();
                logger.WriteToErrorLog(ex.Message, ex.StackTrace, "WMIEvent " + wmiClass);
            }
            // This is reached both when the class has no objects and after a logged error.
            return string.Empty;
        }
    }
}
