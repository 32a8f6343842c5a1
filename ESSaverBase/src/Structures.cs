using System;
using System.Runtime.InteropServices;

namespace ESSaverBase
{
    /// <summary>
    /// Today's figures as read from tblUsages for the screen updates.
    /// </summary>
    public struct UsagesStruct
    {
        public int MonitorTime;
        public double UsageUsers;
        public double UsageHardware;
        public double UsageProcess;
    }

    /// <summary>
    /// Win32 LASTINPUTINFO: the size of the structure and the tick count of the last input.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct LASTINPUTINFO
    {
        public uint cbSize;
        public uint dwTime;
    }

    /// <summary>
    /// Access rights for OpenThread (Win32 values).
    /// </summary>
    [Flags]
    public enum ThreadAccess
    {
        SUSPEND_RESUME = 0x0002
    }

    /// <summary>
    /// The states an active application can be in, as ProcessStatus names them.
    /// </summary>
    public enum ApplicationStatus
    {
        Active,
        Inactive,
        Suspended
    }

    /// <summary>
    /// How often the data is updated (setting CONFIGURATION/UPDATEOFDATA).
    /// </summary>
    public enum UpdateOfDataSchema
    {
        Daily,
        EveryXDays,
        Never
    }

    /// <summary>
    /// The kind of computer, from the chassis description.
    /// </summary>
    public enum ComputerTypeEnum
    {
        Desktop,
        Mobile
    }

    /// <summary>
    /// An energy scheme handed to EnergySchemeMonitor.SetEnergyScheme.
    /// </summary>
    public class ESSaverEnergyScheme
    {
    }
}
