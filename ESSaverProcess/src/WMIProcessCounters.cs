/*
 * Samples every process through WMI's formatted per-process performance data and turns each one
 * into a WMIProcessData with CPU, memory, disk, network and GPU figures. EnergyCharacterization
 * and ESSaverFunctions then convert these into watts, kWh, carbon and euro values.
 * WMIProcessCounters is a lazily created singleton, and callers must set TimerInterval before
 * GetUsages because it is the interval used for that conversion. KillProcess reads
 * tblProcessUsages from essaver.sqlite and ends every running instance of each process whose
 * ShutdownDatum is filled. Kill also settles the database path that CalculateProcessSavings
 * reuses.
 */
using System;
using System.Diagnostics;
using System.Management;
using System.Collections;
using ESSaverInfo;
using System.Data;
using ErrorLogger;
using System.IO;
using System.Globalization;
using System.Threading;
using System.ComponentModel;
using System.Data.SQLite;

using System.Resources;

namespace ESSaverProcess
{
    /// <summary>
    /// Here all Process information is gathered to see which process consumes how much resource usage
    /// But it also determines which process has the longest uptimes, so there we can find processes that can be killed
    /// </summary>
    public class WMIProcessCounters
    {
        private static WMIProcessCounters _instance;
        /// <summary>
        /// Shared EnergyCharacterization instance that turns CPU percentage, memory, NIC and GPU
        /// figures into watts.
        /// </summary>
        private readonly EnergyCharacterization characterisation = EnergyCharacterization.Instance;

        public double CurrentWattUsage;
        /// <summary>
        /// Passed unchanged to CalculateAndConvertUsages for each process, so it must be set before
        /// GetUsages is called.
        /// </summary>
        public int TimerInterval;
        public double TotalkWhUsage;
        public double TotalkWhUsageUserProcesses;

        private readonly int OSMajorVersion;
        private readonly ESSaverFunctions essaverFunctions;
        
        /// <summary>
        /// Multiplied by bytes per second divided by 1000; reads and data/other I/O use this rate,
        /// and writes use EnergyCostDiskWrite.
        /// </summary>
        private double EnergyCostDiskRead = 6.67E-06;
        private double EnergyCostDiskWrite = 1.33E-05;

        private WMIProcessCounters()
        {
            OSVersion oSVersion = new OSVersion();
            // Read once here; it is 0 on platforms other than Win32NT, which selects the
            // WorkingSet branch in GetUsages.
            OSMajorVersion = oSVersion.OS_MajorVersion;
            essaverFunctions = ESSaverFunctions.Instance;
        }

        public static WMIProcessCounters Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new WMIProcessCounters();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Gets the Performacne counters of the processes from WMI.
        /// </summary>
        /// <param name="processList">The list of process data gathered.</param>
        public void GetUsages(out ArrayList processList)
        {
            ArrayList list = new ArrayList();

            try
            {
                // Win32_PerfFormattedData_PerfProc_Process returns one row per process instance,
                // including the Idle and _Total rows that WMI provides.
                ManagementObjectSearcher searcher = new ManagementObjectSearcher(@"root\CIMV2", "SELECT * FROM Win32_PerfFormattedData_PerfProc_Process");
                foreach (ManagementObject obj in searcher.Get())
                {
                    WMIProcessData data = new WMIProcessData();

                    data.ProcessID = Convert.ToInt32(obj["IDProcess"]);
                    data.ProcessName = obj["Name"].ToString().ToLower();
                    // WMI marks 32-bit processes with a " *32" suffix. The last four characters
                    // are cut, so "setup *32" becomes "setup".
                    if (data.ProcessName.IndexOf("*32") != -1)
                    {
                        data.ProcessName = data.ProcessName.Substring(0, data.ProcessName.Length - 4);
                    }
                    data.StartDate = DateTime.Now;

                    try
                    {
                        // This uses the unmodified WMI name as the counter instance. If the
                        // counter is missing or unreadable, PercentProcessorTime keeps its earlier
                        // value.
                        using (PerformanceCounter counter = new PerformanceCounter("Process", "% Processor Time", obj["Name"].ToString(), true))
                        {
                            // The first NextValue of a rate counter returns 0, so the second call
                            // gives the actual sample.
                            counter.NextValue();
                            data.PercentProcessorTime = counter.NextValue();
                        }
                    }
                    catch (Exception)
                    {
                    }

                    data.ProcessName = data.ProcessName + ".exe";
                    // This uses integer division: 50% gives 50 / 100 = 0, so NIC is 0, and only
                    // 100% or more gives 12.
                    data.NIC = 12 * (Convert.ToInt32(data.PercentProcessorTime) / 100);

                    data.DiskIO = Convert.ToDouble(obj["IODataBytesPersec"])
                                + Convert.ToDouble(obj["IOOtherBytesPersec"])
                                + Convert.ToDouble(obj["IOReadBytesPersec"])
                                + Convert.ToDouble(obj["IOWriteBytesPersec"]);

                    // For example, 1000 read bytes/s and 500 write bytes/s give 6.67E-06 × 1 +
                    // 1.33E-05 × 0.5 ≈ 1.33E-05.
                    data.DiskIOWatt = EnergyCostDiskRead * ((Convert.ToDouble(obj["IODataBytesPersec"]))
                                                          + (Convert.ToDouble(obj["IOOtherBytesPersec"]))
                                                          + (Convert.ToDouble(obj["IOReadBytesPersec"]))) / 1000.0;
                    data.DiskIOWatt = data.DiskIOWatt + EnergyCostDiskWrite * (Convert.ToDouble(obj["IOWriteBytesPersec"])) / 1000.0;

                    if (OSMajorVersion >= 6) // Windows Vista
                    {
                        // The private working set is used from major version 6 on; both branches
                        // divide bytes by 1024 to get KB.
                        data.Memory = Convert.ToDouble(obj["WorkingSetPrivate"]) / 1024.0;
                    }
                    else
                    {
                        data.Memory = Convert.ToDouble(obj["WorkingSet"]) / 1024.0; // memory in kb;
                    }
                    data.ElapsedTime = Convert.ToDouble(obj["ElapsedTime"]);

                    // Any other priority, such as normal (8), leaves GPU as it was.
                    int basePriority = Convert.ToInt16(obj["PriorityBase"]);
                    // high priority  => Real time (24) && High (13) => GPU consuming
                    if (basePriority == 24 || basePriority == 13)
                    {
                        data.GPU = 2;
                    }
                    // idle			=> Low (4) && Idle (19)
                    else if (basePriority == 4 || basePriority == 19)
                    {
                        data.GPU = 1;
                    }

                    // stop characterizing the Idle-process, this is useless.
                    if (data.ProcessName.Trim().ToLower() == "idle.exe")
                    {
                        // Idle skips the watt lookup, so CPUCurrent, MemoryWatt, Watt and
                        // PageFileBytes are not filled for it.
                        data.KwhCurrent = 0;
                        data.CarbonCurrent = 0;
                        data.EuroCurrent = 0;
                        data.NIC = 0;
                        data.Memory = 0;
                        data.GPU = 0;
                    }
                    else
                    {
                        // The GPU priority level goes in twice, once as a short and once as a
                        // double. It is replaced below by the GPU watts returned.
                        UsageCPUMemoryGraphics usageData = characterisation.FindWattUsage(data.PercentProcessorTime, Convert.ToInt16(data.GPU), 
                                                                    data.Memory, data.NIC, data.GPU);
                        data.CPUCurrent = usageData.CPUWatt;
                        data.MemoryWatt = usageData.MemoryWatt;
                        data.GraphicsWatt = usageData.GraphicsWatt;

                        KWHCarbonEuro calculatedData = essaverFunctions.CalculateAndConvertUsages(TimerInterval, usageData.TotalWatt);

                        data.KwhCurrent = calculatedData.KWH;
                        data.CarbonCurrent = calculatedData.Carbon;
                        data.EuroCurrent = calculatedData.Euro;

                        data.Watt = usageData.TotalWatt;

                        data.NICWatt = usageData.NICWatt;
                        data.GPU = usageData.GPUWatt;
                        data.PageFileBytes = Convert.ToDouble(obj["PageFileBytes"]);
                    }

                    // The totals add this sample's current values onto the new object's totals;
                    // totals are not carried between calls here.
                    data.KWHTotal = data.KWHTotal + data.KwhCurrent;
                    data.CarbonTotal = data.CarbonTotal + data.CarbonCurrent;
                    data.EuroTotal = data.EuroTotal + data.EuroCurrent;
                    data.FanWatt = 3.8;
                    list.Add(data);

                }
                // dispose after use
                searcher.Dispose();
            }
            catch (ManagementException)
            {
                ErrorLogger.ErrorLogger errorLogger = new ErrorLogger.ErrorLogger();
                // Only a ManagementException is logged here, and the list built so far is still
                // returned through processList.
                errorLogger.WriteToErrorLog("Managementent Key does not exist.", " WMIProcessCounters GetUsages", "");

            }
            processList = list;
        }

        /// <summary>
        /// Returns the percentage of the time delta not covered by the counter delta. For example,
        /// N = 25 and D = 100 give 75. A value below 0.5 becomes 0, and other values are rounded
        /// up.
        /// </summary>
        public static int CalculatePerf100NsecTimerInv(long n2, ulong d2, long n1, ulong d1)
        {
            int result = 0;

            try
            {
                double N = n2 - n1;
                double D = d2 - d1;
                double val = (1.0 - (N / D)) * 100.0;
                // A zero denominator delta gives infinity or NaN, which ends as 0 either through
                // this test or through the catch.
                result = (val >= 0.5) ? Convert.ToInt32(Math.Ceiling(val)) : 0;
            }
            catch
            {
            }
            return result;
        }  
    }

  
    /// <summary>
    /// This class tries to kill all processes that are marked in tblProcessUsages to be auto-killed
    /// </summary>
    [Description("This class tries to kill all processes that are marked in tblProcessUsages to be auto-killed")]
    public class KillProcess
    {
        // Database location is the default location.
        private string DatabaseLocation = RegistryReader.GetStringRegistryValue("FILELOCATIONS",
                                                            "DatabaseLocation", string.Empty);

        /// <summary>
        /// The language setting is applied to the calling thread in Kill and stays on that thread
        /// after Kill returns.
        /// </summary>
        private readonly string strCulture = RegistryReader.GetStringRegistryValue("CONFIGURATION",
                                               "Language", "en-US");

        public int Kill()
        {
            int result = 0;

            SQLiteConnection cnn = new SQLiteConnection();
            try
            {
                // Set current culture to User Interface culture
                Thread.CurrentThread.CurrentCulture = new CultureInfo(strCulture);
                Thread.CurrentThread.CurrentUICulture = new CultureInfo(strCulture);

                // The fallback is stored back in the field, so later calls to
                // CalculateProcessSavings on the same object use it too.
                if (DatabaseLocation.Length == 0)
                    DatabaseLocation = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), 
                                                    "ESSaver", "essaver.sqlite");
                // GetDirectoryName drops the file name: the database is essaver.sqlite in that folder.
                string fileName = Path.Combine(Path.GetDirectoryName(DatabaseLocation), "essaver.sqlite");                    
                cnn.ConnectionString = "Data Source=" + fileName + 
                                       ";New=True;Compress=True;Synchronous=Off";
                 
                // Fill opens and closes the connection by itself, so no explicit Open is needed.
                SQLiteDataAdapter adap = new SQLiteDataAdapter("SELECT ProcessName, ShutdownDatum FROM tblProcessUsages order by Processname", cnn);

                DataTable dtProc = new DataTable();
                adap.Fill(dtProc);

                for (int i = 0; i < dtProc.Rows.Count; i++)
                {
                    // A row counts only when ShutdownDatum has non-blank text; null and whitespace
                    // both skip it.
                    if ((dtProc.Rows[i]["ShutdownDatum"].ToString().Trim().Length > 0))
                    {
                        FindAndKillProcess((dtProc.Rows[i]["ProcessName"]).ToString());
                        // Counts the rows marked for shutdown, not the processes actually ended;
                        // FindAndKillProcess's return value is ignored.
                        result++;
                    }
                }
            }
            catch (SQLiteException SQLex)
            {
                ErrorLogger.ErrorLogger errorLogger = new ErrorLogger.ErrorLogger();
                errorLogger.WriteToErrorLog(SQLex.Message, SQLex.StackTrace, SQLex.InnerException + "Kill processes");
            }
            catch (Exception ex)
            {
                ErrorLogger.ErrorLogger errorLogger = new ErrorLogger.ErrorLogger();
                errorLogger.WriteToErrorLog(ex.Message, ex.StackTrace, ex.InnerException + "Kill processes");
            }
            finally
            {
                cnn.Close();
            }

            return result;
        }

        /// <summary>
        /// Kills the process with the name specified.
        /// </summary>
        /// <param name="name">The process name. The method will kill all instances with the same name.</param>
        /// <returns><c>false</c></returns>
        private bool FindAndKillProcess(string name)
        {
            try
            {
                // Stored names carry .exe, and GetProcessesByName expects none, so "notepad.exe"
                // becomes "notepad".
                string strippedReferal = Path.GetFileNameWithoutExtension(name);
                Process[] processes = Process.GetProcessesByName(strippedReferal);
                foreach (Process p in processes)
                {
                    // An exception from one process is logged and ends the loop for this name;
                    // Kill then continues with the next row.
                    p.Kill();
                }
            }
            catch (Exception ex)
            {
                ErrorLogger.ErrorLogger errorLogger = new ErrorLogger.ErrorLogger();
                errorLogger.WriteToErrorLog(ex.Message, ex.StackTrace, ex.InnerException + "Kill process");
            }
            // Always false, whether or not any process was found or killed.
            return false;
        }

        public double CalculateProcessSavings(int monitorTime)
        {
            double savings = 0;

            SQLiteConnection cnn = new SQLiteConnection();
            try
            {
                // If DatabaseLocation is still empty because Kill never applied its fallback,
                // building this path throws, and the catch logs it and returns 0.
                string fileName = Path.Combine(Path.GetDirectoryName(DatabaseLocation), "essaver.sqlite");
                cnn.ConnectionString = "Data Source=" + fileName + ";New=True;Compress=True;Synchronous=Off";

                // The SQL already excludes nulls; the loop below also drops blank strings.
                SQLiteDataAdapter adap = new SQLiteDataAdapter("SELECT ProcessName, ShutdownDatum FROM tblProcessUsages where shutdowndatum is not null", cnn);

                DataTable dtProc = new DataTable();
                adap.Fill(dtProc);

                for (int i = 0; i < dtProc.Rows.Count; i++)
                {
                    if ((dtProc.Rows[i]["ShutdownDatum"].ToString().Trim().Length > 0))
                    {
                        // This also kills the matching processes, so calling it has the same
                        // effect as Kill on the marked rows.
                        FindAndKillProcess((dtProc.Rows[i]["ProcessName"]).ToString());
                        // The result is the number of marked rows, as with Kill.
                        savings++;
                    }
                }
            }
            catch (SQLiteException SQLex)
            {
                ErrorLogger.ErrorLogger errorLogger = new ErrorLogger.ErrorLogger();
                errorLogger.WriteToErrorLog(SQLex.Message, SQLex.StackTrace, SQLex.InnerException + "CalculateProcessSavings");
            }
            catch (Exception ex)
            {
                ErrorLogger.ErrorLogger errorLogger = new ErrorLogger.ErrorLogger();
                errorLogger.WriteToErrorLog(ex.Message, ex.StackTrace, ex.InnerException + "CalculateProcessSavings general exception");
            }
            finally
            {
                cnn.Close();
            }
            return savings;
        }
    }
}
