/*
 * Records per-process energy usage in two places: the Windows event log and the SQLite table
 * tblProcessUsagesPUE. Construction reads the database location, the refresh interval and the
 * pipe-separated list of monitored processes from the registry, then prepares an ESSaver event
 * source and log. AddProcessUsagesToEventLog writes a pipe-separated entry for any process with
 * CPU load above zero. AddProcessUsagesPUE inserts a row only for processes in the monitored list,
 * and SaveDailyUsages writes a daily summary entry to the same log. Timestamps come from
 * FormatESSaverDatetime, which pads each field with SetLength so the strings sort in time order.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;

using ErrorLogger;
using ESSaverProcess;
using Process = System.Diagnostics.Process;
using System.Data;
using System.Diagnostics;
using System.ComponentModel;

namespace ESSaverProcess
{
    public sealed class PUEProcessUsages
    {
        #region ------ properties/fields ------

        /// <summary>
        /// Filled on the first read of Instance. The constructor is public, so other instances,
        /// each with its own list and log handle, can also exist.
        /// </summary>
        private static PUEProcessUsages _instance;
        private readonly string DatabaseLocation = string.Empty;

        /// <summary>
        /// Entries are compared against lowercased process names, so only lowercase entries match.
        /// An entry equal to AllProcesses enables every process.
        /// </summary>
        public List<string> ProcessesMonitored = new List<string>();
        private EventLog eventLogprivate;
        /// <summary>
        /// Sentinel list entry that makes AddProcessUsagesPUE store rows for every process.
        /// </summary>
        public const string AllProcesses = @"<all processes>";

        /// <summary>
        /// Refresh interval, 10000 by default. AddProcessUsagesPUE multiplies it by 0.001, treating
        /// it as milliseconds.
        /// </summary>
        private readonly int RefreshProcess;

        /// <summary>
        /// Set from outside this class. Each event entry records it as lowercase true or false.
        /// </summary>
        public bool IsVirtual;
        #endregion

        #region ----- constructor -----
        /// <summary>
        /// The constructor of this class
        /// </summary>
        public PUEProcessUsages()
        {
            // Only the directory part of this path is used; it is combined with essaver.sqlite
            // when rows are inserted.
            DatabaseLocation = IniReadValue("FILELOCATIONS", "DatabaseLocation", string.Empty, false);
            // Convert.ToInt32 throws on a non-numeric value, so a bad registry entry makes the
            // constructor, and therefore Instance, fail.
            RefreshProcess = System.Convert.ToInt32(IniReadValue("CONFIGURATION", "RefreshProcesses", "10000", false));
            //fill the list with processes to be monitored
            FillProcessesMonitoredList();

            // The BeginInit/EndInit pair runs the component's initialisation with nothing set in
            // between.
            eventLogprivate = new EventLog();
            ((System.ComponentModel.ISupportInitialize)(eventLogprivate)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(eventLogprivate)).EndInit();
            // The event source is registered once, and later runs find it and skip creation.
            // Source and Log are set here, before any WriteEntry call needs them.
            if (!System.Diagnostics.EventLog.SourceExists("ESSaver"))
            {
                System.Diagnostics.EventLog.CreateEventSource("ESSaver", "ESSaver");
            }
            eventLogprivate.Source = "ESSaver";
            eventLogprivate.Log = "ESSaver";
            // Mono's event log has no size policy.
            try
            {
                eventLogprivate.MaximumKilobytes = 49984;
            }
            catch (NotSupportedException)
            {
            }
        }
        #endregion ----- constructor -----

        #region --- Singleton Stuff ---
        /// <summary>
        /// Singleton Instance
        /// </summary>
        public static PUEProcessUsages Instance
        {
            get { return _instance ?? (_instance = new PUEProcessUsages()); }
        }

        #endregion --- Singleton Stuff ---

        #region --- Global methods and functions ---

        /// <summary>
        /// Method to read a setting from the registry
        /// </summary>
        /// <param name="Section">section in ESSaver</param>
        /// <param name="Key">key</param>
        /// <param name="Default">value returned if nothing is found</param>
        /// <param name="isNumeric">if true then an empty value will be converted to '0'</param>
        /// <returns>the value that is read</returns>
        public string IniReadValue(string Section, string Key, string Default, Boolean isNumeric)
        {
            // Behaves like EnergyCharacterization.IniReadValue: a missing key gives Default, and
            // with isNumeric an empty result becomes "0".
            string result = RegistryReader.GetStringRegistryValue(Section, Key, Default);

            if (result == string.Empty)
            {
                if (isNumeric)
                {
                    result = "0";
                }
            }

            return result;
        }

        #endregion --- Global methods and functions ---

        #region Methods

        /// <summary>
        /// Fills the list with processes to be monitored from the registry
        /// </summary>
        private void FillProcessesMonitoredList()
        {
            // The list is cleared first so a repeated call replaces entries instead of appending.
            // Example: "notepad|<all processes>" yields two entries. An empty value still yields
            // one empty entry, because Split returns a single empty string.
            ProcessesMonitored.Clear();
            string iniReadValue = IniReadValue("PUEPROCESSESMONITORED", "ProcessesMonitored", string.Empty, false);
            foreach (string s in iniReadValue.Split('|'))
            {
                ProcessesMonitored.Add(s);
            }
        }
        /// <summary>
        /// Formats a datetime to an ESSaver string from current datetime. This is a special ESSaver variation (YYYYMMDDHH:mm:ss).
        /// </summary>
        /// <param name="dateTime">the datetime to format</param>
        /// <param name="nullifyTime">if true the HH:mm:ss is set to '0'</param>
        /// <returns><b>string:</b> an ordinary string</returns>
        public string FormatESSaverDatetime(DateTime dateTime, bool nullifyTime)
        {
            // Example: month 3, day 5, hour 9, minute 7 and second 2 give the year followed by
            // 0305090702. With nullifyTime, the last six digits are 000000. Any exception is
            // logged and a fixed fallback timestamp is returned.
            string result;
            try
            {
                if (nullifyTime)
                {
                    result = dateTime.Year.ToString() + SetLength(dateTime.Month.ToString(), 2) + SetLength(dateTime.Day.ToString(), 2)
                        + "000000";
                }
                else //correct the day detection
                {
                    result = dateTime.Year.ToString() + SetLength(dateTime.Month.ToString(), 2) + SetLength(dateTime.Day.ToString(), 2)
                        + SetLength(dateTime.Hour.ToString(), 2) + SetLength(dateTime.Minute.ToString(), 2) +
                        SetLength(dateTime.Second.ToString(), 2);
                }
            }
            catch (Exception ex)
            {
                ErrorLogger.ErrorLogger errorLog = new ErrorLogger.ErrorLogger();
                errorLog.WriteToErrorLog(ex.Message, ex.StackTrace, "Format ESSaverDateTime");
                result = "20000101000000";
            }
            return result;
        }



        /// <summary>
        /// the initial purpose of this method was to set a certain amount of characters of a string on a fixed length. 
        /// Basically it was used to make a variable statement of characters from [0-n] time-period to [00-nn] we went this 
        /// because when we query the DB the result won't be ordered correctly because they all have a different length.
        /// </summary>
        /// <param name="inputString">the string</param>
        /// <param name="numberOfPositions">the number of chars we want to use from the string</param>
        /// <returns>a string equal to numberOfPositions</returns>
        public string SetLength(string inputString, int numberOfPositions)
        {
            // Pads on the left with spaces, then turns every space into '0', so "7" with 2 becomes
            // "07". Spaces already inside a short input become zeros too. Input as long as
            // numberOfPositions or longer comes back unchanged and is never cut. A null input
            // throws, is logged, and yields an empty string.
            string result = string.Empty;
            try
            {
                if (inputString.Length < numberOfPositions)
                {
                    result = inputString.PadLeft(numberOfPositions);
                    result = result.Replace(' ', '0');
                }
                else
                {
                    result = inputString;
                }
            }
            catch (Exception ex)
            {
                ErrorLogger.ErrorLogger errorLog = new ErrorLogger.ErrorLogger();
                errorLog.WriteToErrorLog(ex.Message, ex.StackTrace, "SetLength");
                return string.Empty;
            }
            return result;
        }

        /// <summary>
        /// Writes the usages of a process to the event log
        /// </summary>
        /// <param name="process"></param>
        public void AddProcessUsagesToEventLog(WMIProcessData process)
        {
            try
            {
                // Only processes with CPU load above zero are logged.
                if (process.PercentProcessorTime > 0)
                {
                    //ESSaver date
                    string date = FormatESSaverDatetime(DateTime.Now, false);

                    // Minutes since midnight, from 0 to 1439; for example, 14:30 gives 870.
                    int minuteNumber = (DateTime.Now.Hour * 60) + DateTime.Now.Minute;
                    // The entry is "ESSaverData:" followed by 17 pipe-separated fields in this
                    // fixed order. Watt, carbon and euro values get eight decimals using the
                    // current culture, so the decimal separator follows the machine's locale.
                    this.eventLogprivate.WriteEntry(string.Format("ESSaverData:{0}|{1}|{2}|{3}|{4}|{5}|{6}|{7}|{8}|{9}|{10}|{11}|{12}|{13}|{14}|{15}|{16}", date,
                    DateTime.Now.DayOfYear,
                    minuteNumber, process.ProcessName,
                    process.Memory, string.Format("{0:0.00000000}", process.MemoryWatt),
                    process.PercentProcessorTime,
                    process.CPUCurrent,
                    string.Format("{0:0.00000000}", process.CarbonCurrent),
                    string.Format("{0:0.00000000}", process.EuroCurrent), process.NIC,
                    string.Format("{0:0.00000000}", process.NICWatt),
                    process.DiskIO,
                    string.Format("{0:0.00000000}", process.DiskIOWatt),
                    process.ComputerTotal,
                    IsVirtual.ToString().ToLower(),
                    process.ProcessID));
                }
            }
            catch (SQLiteException er)
            {
                // Only SQLiteException is caught here. Any other exception, such as one from
                // WriteEntry, goes to the caller.
                eventLogprivate.WriteEntry(er.Message);
            }
        }

        /// <summary>
        /// Stores the usages of a monitored process in the database
        /// </summary>
        /// <param name="process"></param>
        public void AddProcessUsagesPUE(WMIProcessData process)
        {
            //used to insert data
            if (ProcessesMonitored.IndexOf(process.ProcessName.ToLower()) != -1 || ProcessesMonitored.IndexOf(AllProcesses) != -1)
            {
                // Reached only when the lowercase process name is listed or when AllProcesses is
                // listed. A new connection is opened for each call.
                SQLiteConnection sqlcon = new SQLiteConnection();
                try
                {
                    string pathName = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(DatabaseLocation), "essaver.sqlite");
                    sqlcon.ConnectionString = "Data Source=" + pathName + ";New=True;Compress=True;Synchronous=Off";
                    sqlcon.Open();

                    var sqlcmd = sqlcon.CreateCommand();

                    // Date and minute are computed here for this row; day of year goes in as
                    // DayNumber.
                    string date = FormatESSaverDatetime(DateTime.Now, false);
                    int minuteNumber = (DateTime.Now.Hour * 60) + DateTime.Now.Minute;

                    // This is the CPU percentage times the refresh interval in seconds, for
                    // example 25 × (10000 × 0.001) = 250. Convert.ToInt32 rounds halves to even.
                    int monitorTime = System.Convert.ToInt32(process.PercentProcessorTime * (RefreshProcess * 0.001));
                    // Parameters are bound by name, so the order they are added to the command
                    // below does not matter.
                    string sqlquery =
                        "insert into tblProcessUsagesPUE(Datum, DayNumber,MinuteNumber,MonitorTime,TotalProcessorTime,PPUE, ProcessName,MemoryUsage,MemoryWatt,CPUUsage,CPUWatt,KWHCurrent,CarbonCurrent,EuroCurrent,NICUsage,NICWatt,FanUsage,FanWatt, DiskIO, DiskIOWatt) " +
                        "values(@Datum, @DayNumber,@MinuteNumber,@MonitorTime,@TotalProcessorTime,@PPUE, @ProcessName,@MemoryUsage,@MemoryWatt,@CPUUsage,@CPUWatt,@KWHCurrent,@CarbonCurrent,@EuroCurrent,@NICUsage,@NICWatt,@FanUsage,@FanWatt, @DiskIO, @DiskIOWatt) ";
                    var DayNumber = new SQLiteParameter("@DayNumber", SqlDbType.Int);
                    DayNumber.Value = DateTime.Now.DayOfYear;
                    var MinuteNumber = new SQLiteParameter("@MinuteNumber", SqlDbType.Int);
                    MinuteNumber.Value = minuteNumber;

                    var MonitorTime = new SQLiteParameter("@MonitorTime", SqlDbType.Int);
                    MonitorTime.Value = monitorTime;
                    var TotalProcessorTime = new SQLiteParameter("@TotalProcessorTime", SqlDbType.Int);
                    // The TotalProcessorTime column receives the process's ElapsedTime.
                    TotalProcessorTime.Value = process.ElapsedTime;
                    sqlcmd.Parameters.Add(new SQLiteParameter("@Datum", date));
                    sqlcmd.Parameters.Add(new SQLiteParameter("@ProcessName", process.ProcessName));
                    sqlcmd.Parameters.Add(new SQLiteParameter("@PPUE", process.PPUE));
                    sqlcmd.Parameters.Add(new SQLiteParameter("@MemoryUsage", process.Memory));
                    sqlcmd.Parameters.Add(new SQLiteParameter("@MemoryWatt", process.MemoryWatt));
                    sqlcmd.Parameters.Add(new SQLiteParameter("@CPUUsage", process.PercentProcessorTime));
                    sqlcmd.Parameters.Add(new SQLiteParameter("@CPUWatt", process.CPUCurrent));
                    sqlcmd.Parameters.Add(new SQLiteParameter("@KWHCurrent", process.KwhCurrent));
                    sqlcmd.Parameters.Add(new SQLiteParameter("@CarbonCurrent", process.CarbonCurrent));
                    sqlcmd.Parameters.Add(new SQLiteParameter("@EuroCurrent", process.EuroCurrent));
                    sqlcmd.Parameters.Add(new SQLiteParameter("@NICUsage", process.NIC));
                    sqlcmd.Parameters.Add(new SQLiteParameter("@NICWatt", process.NICWatt));
                    sqlcmd.Parameters.Add(new SQLiteParameter("@FanUsage", DbType.AnsiString));
                    sqlcmd.Parameters.Add(new SQLiteParameter("@FanWatt", process.FanWatt));
                    sqlcmd.Parameters.Add(new SQLiteParameter("@DiskIO", process.DiskIO));
                    sqlcmd.Parameters.Add(new SQLiteParameter("@DiskIOWatt", process.DiskIOWatt));
                    sqlcmd.Parameters.Add(DayNumber);
                    sqlcmd.Parameters.Add(MinuteNumber);
                    sqlcmd.Parameters.Add(MonitorTime);
                    sqlcmd.Parameters.Add(TotalProcessorTime);
                    sqlcmd.CommandText = sqlquery;
                    sqlcmd.CommandType = CommandType.Text;
                    // Any failure is logged and not rethrown, so a row that was not stored shows
                    // up only in the error log.
                    sqlcmd.ExecuteNonQuery();
                    sqlcmd.Dispose();
                }
                catch (SQLiteException er)
                {
                    ErrorLogger.ErrorLogger errorLog = new ErrorLogger.ErrorLogger();
                    errorLog.WriteToErrorLog(er.Message, er.StackTrace, er.InnerException + "sqlite AddProcessUsagesPUE");
                }
                catch (Exception er)
                {
                    ErrorLogger.ErrorLogger errorLog = new ErrorLogger.ErrorLogger();
                    errorLog.WriteToErrorLog(er.Message, er.StackTrace, er.InnerException + "AddProcessUsagesPUE");
                }
                finally
                {
                    // Closing in finally releases the database file even when the insert fails.
                    sqlcon.Close();
                }
            }
        }

        /// <summary>
        /// Method to save the daily usages
        /// </summary>
        /// <param name="erf"></param>
        /// <param name="machineGUID"></param>
        public void SaveDailyUsages(ESSaverReportFields erf, string machineGUID)
        {
            try
            {
                // Values are joined with '|' and later written after a DailyUsage prefix. Decimal
                // fields use the invariant culture, with nine decimals or seven for carbon, so the
                // separator is '.' on any locale, unlike the per-process event entries.
                string eventMessage = erf.UserName + '|' + erf.Organisation + '|' + erf.ESSaverSerialNumber + '|' + erf.MachineID + '|' + erf.Date + '|' +
                erf.MonitorTime + '|' + erf.SavingsTime + '|' + erf.IdleTime + '|' + erf.KWH.ToString("0.000000000", System.Globalization.CultureInfo.InvariantCulture) + '|' +
                erf.Carbon.ToString("0.0000000", System.Globalization.CultureInfo.InvariantCulture) + '|' + erf.Euro.ToString("0.000000000", System.Globalization.CultureInfo.InvariantCulture) + '|' + erf.KWHSaved.ToString("0.000000000", System.Globalization.CultureInfo.InvariantCulture) + '|' +
                erf.CarbonSaved.ToString("0.0000000", System.Globalization.CultureInfo.InvariantCulture) + '|' + erf.EuroSaved.ToString("0.000000000", System.Globalization.CultureInfo.InvariantCulture) + '|' + erf.SaveSetting.ToString() + '|' +
                erf.KWHHardware.ToString("0.000000000", System.Globalization.CultureInfo.InvariantCulture) + '|' + erf.KWHProcess.ToString("0.000000000", System.Globalization.CultureInfo.InvariantCulture) + '|' + erf.KWHUserIdle.ToString("0.000000000", System.Globalization.CultureInfo.InvariantCulture) + '|' +
                erf.KWHHardwareSaved.ToString("0.000000000", System.Globalization.CultureInfo.InvariantCulture) + '|' + erf.KWHProcessSaved.ToString("0.000000000", System.Globalization.CultureInfo.InvariantCulture) + '|' + erf.KWHUserIdleSaved.ToString("0.000000000", System.Globalization.CultureInfo.InvariantCulture);

                //To store the daily usage into the eventlog
                this.eventLogprivate.WriteEntry(string.Format("DailyUsage|{0}", eventMessage));
            }
            catch (Exception er)
            {
                // Failures are logged and swallowed; the caller is not told.
                ErrorLogger.ErrorLogger errorLog = new ErrorLogger.ErrorLogger();
                errorLog.WriteToErrorLog(er.Message, er.StackTrace, er.InnerException + "SaveDailyUsages");
            }
        }

        #endregion
    }


}
