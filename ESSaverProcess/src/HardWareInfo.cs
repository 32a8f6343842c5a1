/*
 * Collects WMI properties for processors, physical memory and network adapters into a list of
 * category, name and value items. It then either replaces the contents of tblHardwareInfo in the
 * essaver.sqlite database or writes each non-blank item to the ESSaverHardware event log. The
 * constructor reads the database location from the registry and prepares the event log source, and
 * the class is usually reached through a lazily created shared instance. Both save methods clear
 * the shared list first, so each run reports only what that run found. Database and WMI failures
 * are logged through ErrorLogger instead of being thrown.
 */
using System;
using System.Collections;
using System.Management;
using System.Diagnostics;
using System.Data;
using System.ComponentModel;
using System.IO;
using ErrorLogger;
using System.Data.SQLite;

namespace ESSaverProcess
{
    /// <summary>
    /// A single piece of hardware information.
    /// </summary>
    public class HardwareInfoItem
    {
        /// <summary>
        /// Category is the Name property of the WMI object the item came from, Name is the property
        /// name, and Value is its text form, which stays empty when the property has no value.
        /// </summary>
        public string Category = string.Empty;
        public string Name = string.Empty;
        public string Value = string.Empty;
    }

    public sealed class HardwareInfo
    {
        /// <summary>
        /// Created on the first read of Instance and kept from then on.
        /// </summary>
        private static HardwareInfo _instance;
        /// <summary>
        /// Holds HardwareInfoItem objects; InsertInfo fills it, and AddHardwareInfo and
        /// SaveHardwareInfoToEventlog read it.
        /// </summary>
        private readonly ArrayList HardwareInfoList;
        // Database location is the default location.
        private readonly string DatabaseLocation = string.Empty;
        private readonly EventLog eventLoghardware;

        public HardwareInfo()
        {
            // Only the directory part of this value is used later, with essaver.sqlite appended.
            // An empty value makes both database methods fail and log.
            DatabaseLocation = IniReadValue("FILELOCATIONS",
                                             "DatabaseLocation", string.Empty, false);

            HardwareInfoList = new ArrayList();

            // The BeginInit and EndInit pair completes component initialization before Source, Log
            // and the size limit are set.
            eventLoghardware = new EventLog();
            ((System.ComponentModel.ISupportInitialize)(this.eventLoghardware)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.eventLoghardware)).EndInit();

            // A missing source is registered under a log of the same name, so WriteEntry later
            // writes to the ESSaverHardware log.
            if (!EventLog.SourceExists("ESSaverHardware"))
            {
                EventLog.CreateEventSource("ESSaverHardware", "ESSaverHardware");
            }
            eventLoghardware.Source = "ESSaverHardware";
            eventLoghardware.Log = "ESSaverHardware";
            // The size must be a multiple of 64 KB: 49984 = 781 × 64. Mono's event log has no
            // size policy.
            try
            {
                eventLoghardware.MaximumKilobytes = 49984;
            }
            catch (NotSupportedException)
            {
            }
        }

        public static HardwareInfo Instance
        {
            get
            {
                // The instance is built on first use, so the registry read and event log setup
                // happen at that moment.
                if (_instance == null)
                {
                    _instance = new HardwareInfo();
                }
                return _instance;
            }
        }

        /// <summary>
        /// The table is emptied before the new rows go in, so it holds only the latest snapshot. A
        /// failed delete is logged, and the insert still runs afterwards.
        /// </summary>
        public void SaveHardwareInfo()
        {
            HardwareInfoList.Clear();
            DeleteHardwareInfo();

            // The order of these calls sets the order of the rows: processor items first, then
            // memory, then the two network classes.
            InsertInfo("Win32_Processor");
            InsertInfo("Win32_PhysicalMemory");
            InsertInfo("Win32_NetworkAdapter");
            InsertInfo("Win32_NetworkAdapterConfiguration");

            AddHardwareInfo();
        }

        /// <summary>
        /// Gathers the same four WMI classes but leaves the database alone.
        /// </summary>
        public void SaveHardwareInfoToEventlog()
        {
            HardwareInfoList.Clear();

            InsertInfo("Win32_Processor");
            InsertInfo("Win32_PhysicalMemory");
            InsertInfo("Win32_NetworkAdapter");
            InsertInfo("Win32_NetworkAdapterConfiguration");


            foreach (HardwareInfoItem info in HardwareInfoList)
            {
                // One entry is written per property, and blank values are skipped, so properties
                // with no value never reach the log.
                if (info.Value.Trim().Length > 0)
                    eventLoghardware.WriteEntry(string.Format("ESS Hardwareinfo: {0},{1},{2}",
                                                              info.Category, info.Name, info.Value));
            }
        }


        /// <summary>
        /// Reads a setting from the registry
        /// </summary>
        /// <param name="Section">Section of the setting</param>
        /// <param name="Key">Key of the setting</param>
        /// <param name="Default">The default value</param>
        /// <param name="isNumeric">return "0" instead of an empty string</param>
        /// <returns>The value of the setting</returns>
        private string IniReadValue(string Section, string Key, string Default, bool isNumeric)
        {
            string result = RegistryReader.GetStringRegistryValue(Section, Key, Default);

            // An empty result becomes "0" only when isNumeric is set. Otherwise the registry
            // value, or the Default passed to RegistryReader, is returned unchanged.
            if (result == string.Empty)
            {
                if (isNumeric)
                {
                    result = "0";
                }
            }
            return result;
        }

        private void AddHardwareInfo()
        {
            SQLiteConnection cnn = new SQLiteConnection();
            try
            {
                // The file name is swapped for essaver.sqlite in the same folder; for example,
                // data\any.db becomes data\essaver.sqlite.
                string fileName = Path.Combine(Path.GetDirectoryName(DatabaseLocation),
                                                                "essaver.sqlite");

                // New=True lets SQLite create the file if it is absent, and Synchronous=Off skips
                // waiting for disk flushes on each write.
                cnn.ConnectionString = "Data Source=" + fileName + ";New=True;Compress=True;Synchronous=Off";
                cnn.Open();

                // Each item gets its own parameterized insert with no transaction, so an error
                // stops the loop but keeps the rows already written.
                foreach (HardwareInfoItem info in HardwareInfoList)
                {
                    SQLiteCommand myCmd = cnn.CreateCommand();

                    string updateString = "insert into tblHardwareInfo(Category, Name, Value) " +
                                        "values(@Category, @NameDesc, @ValueDesc) ";
                    myCmd.Parameters.Add(new SQLiteParameter("@Category", info.Category));
                    myCmd.Parameters.Add(new SQLiteParameter("@NameDesc", info.Name));
                    myCmd.Parameters.Add(new SQLiteParameter("@ValueDesc", info.Value));
                    myCmd.CommandText = updateString;
                    myCmd.CommandType = CommandType.Text;
                    myCmd.ExecuteNonQuery();
                    myCmd.Dispose();
                }
            }
            catch (SQLiteException SQLex)
            {
                ErrorLogger.ErrorLogger errorLogger = new ErrorLogger.ErrorLogger();
                errorLogger.WriteToErrorLog(SQLex.Message, SQLex.StackTrace, SQLex.InnerException + "sqlite Add Add HardwareInfo");
            }
            catch (Exception ex)
            {
                ErrorLogger.ErrorLogger errorLogger = new ErrorLogger.ErrorLogger();
                errorLogger.WriteToErrorLog(ex.Message, ex.StackTrace, ex.InnerException + "Add HardwareInfo");
            }
            finally
            {
                // Runs even when Open failed, so the connection is not left open.
                cnn.Close();
            }
        }

        private void DeleteHardwareInfo()
        {
            SQLiteConnection cnn = new SQLiteConnection();
            try
            {
                string fileName = Path.Combine(Path.GetDirectoryName(DatabaseLocation),
                                                                "essaver.sqlite");

                cnn.ConnectionString = "Data Source=" + fileName + ";New=True;Compress=True;Synchronous=Off";
                cnn.Open();

                SQLiteCommand myCmd = cnn.CreateCommand();

                // Removes every row without a filter, which is what makes SaveHardwareInfo a full
                // replace.
                string deleteString = "delete from tblHardwareInfo";
                
                myCmd.CommandText = deleteString;
                myCmd.CommandType = CommandType.Text;
                myCmd.ExecuteNonQuery();
                myCmd.Dispose();
            }
            catch (SQLiteException SQLex)
            {
                ErrorLogger.ErrorLogger errorLogger = new ErrorLogger.ErrorLogger();
                errorLogger.WriteToErrorLog(SQLex.Message, SQLex.StackTrace, SQLex.InnerException + "sqlite Add Add HardwareInfo");
            }
            catch (Exception ex)
            {
                ErrorLogger.ErrorLogger errorLogger = new ErrorLogger.ErrorLogger();
                errorLogger.WriteToErrorLog(ex.Message, ex.StackTrace, ex.InnerException + "Add HardwareInfo");
            }
            finally
            {
                cnn.Close();
            }
        }

        /// <summary>
        /// Key is concatenated into the WQL query, so it must be a WMI class name. Every exception
        /// is logged, and items added before it stay in the list.
        /// </summary>
        private void InsertInfo(string Key)
        {
            // Builds a query such as select * from Win32_Processor. The searcher runs it when Get
            // is enumerated inside the try, so query errors are logged too.
            ManagementObjectSearcher objInfo = new ManagementObjectSearcher("select * from " + Key);
            try
            {
                string DeviceDescription = string.Empty;
                HardwareInfoItem hardwareItem;
                string[] sValue;
                string sTmp;

                ushort[] ushValue;
                string ushTmp;

                foreach (ManagementObject o in objInfo.Get())
                {
                    try
                    {
                        DeviceDescription = o["Name"].ToString();
                    }
                    // If Name is missing, the items get no category rather than the previous object's.
                    catch { DeviceDescription = string.Empty; }

                    // Returning here also skips any later objects from the same query.
                    if (o.Properties.Count <= 0)
                        return;

                    // Every property yields one item, even without a value, so the list mirrors
                    // the full WMI property set.
                    foreach (PropertyData p in o.Properties)
                    {
                        hardwareItem = new HardwareInfoItem();
                        hardwareItem.Category = DeviceDescription;
                        hardwareItem.Name = p.Name;

                        //no value no need to proceed
                        if (p.Value != null && p.Value.ToString() != "")
                        {
                            // Matching is on the runtime type name, so only string and ushort
                            // arrays are joined; any other array falls to ToString.
                            switch (p.Value.GetType().ToString())
                            {
                                // Elements are joined with a trailing space: {"a","b"} gives "a b
                                // ".
                                case "System.String[]":
                                    sValue = (string[])p.Value;
                                    sTmp = "";
                                    foreach (string s in sValue)
                                    {
                                        sTmp += s + " ";
                                    }
                                    hardwareItem.Value = sTmp;
                                    break;

                                // The numbers are joined the same way: {1,2} gives "1 2 ".
                                case "System.UInt16[]":
                                    ushValue = (ushort[])p.Value;
                                    ushTmp = "";
                                    foreach (ushort ush in ushValue)
                                    {
                                        ushTmp += ush.ToString() + " ";
                                    }
                                    hardwareItem.Value = ushTmp;
                                    break;
                                default:
                                    hardwareItem.Value = p.Value.ToString();
                                    break;
                            }
                        }
                        HardwareInfoList.Add(hardwareItem);
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLogger.ErrorLogger errorLog = new ErrorLogger.ErrorLogger();
                errorLog.WriteToErrorLog(ex.Message, ex.StackTrace, ex.InnerException + "InsertInfo " + Key);
            }
        }
    }
}
