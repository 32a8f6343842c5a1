/*
 * Holds one process's usage readings and its derived energy, carbon and cost figures as public
 * fields. The fields are filled elsewhere and read by PUEProcessUsages. AddProcessUsagesToEventLog
 * writes many of them into a pipe-separated event entry, and AddProcessUsagesPUE maps them to
 * columns of tblProcessUsagesPUE.
 */
using System;
using System.ComponentModel;

namespace ESSaverProcess
{
    public class WMIProcessData
    {
        /// <summary>
        /// Lowercased before it is matched against the monitored process list.
        /// </summary>
        [Description("Name of the process")]
        public string ProcessName = string.Empty;
        [Description("ID of the process")]
        public int ProcessID;
        [Description("The amount of memory the process uses in kilobyte")]
        public double Memory;
        /// <summary>
        /// Stored in the TotalProcessorTime column.
        /// </summary>
        [Description("The elapsed time since the last record")]
        public double ElapsedTime;
        [Description("The amount of energyconsumption in ")]
        public double MemoryWatt;
        public DateTime StartDate;
        /// <summary>
        /// A value of zero or less suppresses the event log entry. The value also scales the stored
        /// MonitorTime.
        /// </summary>
        [Description("This is the CPU load per process as a percentage of total")]
        public double PercentProcessorTime;
        /// <summary>
        /// Stored in the CPUWatt column and written as the CPU watt field of the event entry.
        /// </summary>
        [Description("CPU Energy Consumption. The figure is the total for ALL cores the process is running on. In Watt")]
        public double CPUCurrent;
        [Description("CarbonCurrent is the total amount of usage for this particular process. In kilogram")]
        public double CarbonCurrent;
        public double CarbonTotal;
        [Description("EuroCurrent is the total amount of usage for this particular process. In euro")]
        public double EuroCurrent;
        public double EuroTotal;
        [Description("KWHCurrent is the total amount of usage for this particular process. In kiloWattHour")]
        public double KwhCurrent;
        public double KWHTotal;
        [Description("GraphicsWatt is current energy consumption in Watt")]
        public double GraphicsWatt;
        [Description("Total energyconsumption (CPU/Memory/NIC/Fan/Board/GPU) for this particular process, In Watt")]
        public double Watt;
        [Description("Network Interface Card.")]
        public double NIC;
        public double NICWatt;
        /// <summary>
        /// Written into the event entry just before the virtual flag.
        /// </summary>
        [Description("A total usage, for all all processes, hardware, monitors, usb etcetera combined.")]
        public double ComputerTotal;
        [Description("Graphical Processor Unit. Usage percentage")]
        public double GPU;
        public double FanWatt;
        public double PageFileBytes;
        [Description("DiskIO all diskio in kb/sec")]
        public double DiskIO;
        public double DiskIOWatt;
        [Description("Process Power Usage Efficiency")]
        public double PPUE;
    }
}
