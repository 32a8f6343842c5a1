/*
 * Declares shared data types for the energy-saving code: an enum of Windows releases,
 * ESSaverReportFields, a flat record of dates, energy, carbon and euro figures, times and machine
 * and user identity for one report, and UsageCPUMemoryGraphics, the per-process watt breakdown.
 * FindWattUsage returns a UsageCPUMemoryGraphics, and GetUsages copies its CPU, memory, graphics,
 * NIC, GPU and total watts into each process record.
 */
using System;
using ESSaverProcess;
using ESSaverInfo;
using System.Data.SQLite;
using ErrorLogger;

namespace ESSaverProcess
{
    public enum OS
    {
        Windows98,
        WindowsME,
        WindowsNT40,
        Windows2000,
        WindowsXP,
        WindowsServer2003,
        WindowsVista2008
    }
    
    public struct ESSaverReportFields
    {
        public DateTime Date;
        public double KWH;
        public double CarbonSaved;
        public double EuroSaved;
        public double KWHUserIdle;
        public double Carbon;
        public double Euro;
        public double KWHSaved;
        public int MonitorTime;
        public int IdleTime;
        public int SavingsTime;
        public double SaveSetting;
        public string MachineID;
        public string UserName;
        public string Organisation;
        public double KWHHardwareSaved;
        public double KWHHardware;
        public double KWHUserIdleSaved;
        public double KWHProcess;
        public double KWHProcessSaved;
        public string ESSaverSerialNumber;
        public string ESSaverDate;
    }

    /// <summary>
    /// This struct keeps track of all the Watt Usage-calculations
    /// </summary>
    public struct UsageCPUMemoryGraphics
    {
        public double CPUPercentage;
        public double GPUWatt;
        public double GraphicsWatt;
        public double MemoryWatt;
        public double NICWatt;
        public double CPUWatt;
        /// <summary>
        /// TotalWatt is the figure GetUsages passes to CalculateAndConvertUsages to get kWh, carbon
        /// and euro values.
        /// </summary>
        public double TotalWatt;
    }
}
