/*
 * Keeps daily energy records in the tblusages table of essaver.sqlite beside the settings
 * singleton's DatabaseLocation, one row per formatted date. AddUsage inserts the day's row or adds
 * to it, GetTodaysUsage reads today's row back, and SetUsagesSend flags a day's row as sent.
 * CalculateTotals sums every row and writes rounded savings totals to the settings store.
 * CalculateUsages does no database work; it only turns a wattage over a span of seconds into kWh,
 * carbon and euro properties. Methods that touch the database log exceptions instead of throwing
 * and close their connection in finally.
 */
using System;
using System.IO;
using System.Globalization;
using System.Data.SQLite;
using System.Data;
using System.Threading;
using ErrorLogger;
using ESSaverProcess;


namespace ESSaverBase
{
    public sealed class Usages
    {
        /// <summary>
        /// Runs before the constructor body, reading CONFIGURATION/Language with en-US as the
        /// default. A culture name that CultureInfo rejects makes the constructor throw before the
        /// settings are assigned.
        /// </summary>
        readonly string strCulture = RegistryReader.GetStringRegistryValue("CONFIGURATION", "Language", "en-US");
        /// <summary>
        /// Created on the first read of Instance and reused after that.
        /// </summary>
        static Usages _instance = null;
        /// <summary>
        /// Settings singleton that supplies the database path, date formatting, user names and
        /// price factors. It stays null if the constructor fails before assigning it.
        /// </summary>
        public ESSaverSingleton EssaverIniFile;
        public double CarbonHardwareSaved = 0.0;
        public double CarbonProcessesSaved = 0.0;

        /// <summary>
        /// CarbonUsage, EuroUsage and KiloWattUsage are overwritten on each CalculateUsages call.
        /// </summary>
        public double CarbonUsage { get; set; }
        /// <summary>
        /// Not read by CalculateUsages, which takes the price from the settings singleton instead.
        /// </summary>
        public double EuroPerKwh { get; set; }
        public double EuroSaved = 0.0;
        public double EuroUsage { get; set; }
        public double KiloWattSaved = 0.0;
        public double KiloWattUsage { get; set; }
        public double StandbyKillCarbonSaved = 0.0;
        /// <summary>
        /// TotalSavehardwarekwh, TotalSaveprocessorkwh and TotalSaveusertijd hold the column sums
        /// of SaveHardware, SaveProcesses and SaveUsers from the last CalculateTotals run.
        /// </summary>
        public double TotalSavehardwarekwh = 0.0;
        public double TotalSaveprocessorkwh = 0.0;
        public double TotalSaveusertijd = 0;

        public DataSet datasetUsages;
        /// <summary>
        /// The three TotalUsage fields hold the sums of the usage columns. They are also refreshed
        /// by CalculateTotals, and zeroed when the table has no saving totals.
        /// </summary>
        public double TotalUsageHardware = 0.0;
        public double TotalUsageProcess = 0.0;
        public double TotalUsageUsers = 0.0;
        public int TotalUserTime = 0;
        public double Totaluserkwh = 0.0;

        #region Singleton implementations

        /// <summary>
        /// Builds the single instance lazily; the private constructor keeps other code from
        /// creating more.
        /// </summary>
        public static Usages Instance
        {
            get
            {
                if (_instance == null) {
                    _instance = new Usages ();
                }
                return _instance;
            }
        }




        /// <summary>
        /// Sets the calling thread's culture and UI culture to the configured language, then
        /// fetches the settings. If the culture step throws, the exception is logged and
        /// EssaverIniFile stays null, which SetUsagesSend checks for.
        /// </summary>
        private  Usages() {
            try {
                Thread.CurrentThread.CurrentCulture = new CultureInfo (strCulture);
                Thread.CurrentThread.CurrentUICulture = new CultureInfo (strCulture);
                EssaverIniFile = ESSaverSingleton.Instance;
            } catch (Exception ex) {
                var logger = new ErrorLogger.ErrorLogger ();
                logger.WriteToErrorLog (ex.Message, ex.StackTrace, "Usages constructor");
            }
        }

        #endregion

        public void SetUsagesSend(DateTime date)
        {
            var myConnection = new SQLiteConnection();
            try {
                // Switches the calling thread to the invariant culture and leaves it that way
                // after return. This also changes how later code on that thread formats and parses
                // numbers and dates.
                Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
                Thread.CurrentThread.CurrentUICulture = CultureInfo.InvariantCulture;

                // Covers a constructor that logged an exception before the settings were assigned.
                if (this.EssaverIniFile == null) {
                    EssaverIniFile = ESSaverSingleton.Instance;
                }
                String datastore = Path.Combine(Path.GetDirectoryName(EssaverIniFile.DatabaseLocation), "essaver.sqlite");
                myConnection.ConnectionString = "Data Source=" + datastore + ";New=True;Compress=True;Synchronous=Off";
                myConnection.Open();
                // Uses the same formatting call as AddUsage and GetTodaysUsage, so for the same
                // date the key matches the stored datum.
                String cDate = EssaverIniFile.FormatESSaverDatetime(date, true);

                // Updates every row with that datum. A date with no row changes nothing and raises
                // no error.
                var sql = " update tblusages set senttoweb = 1 where datum = @datum ";


                var myCommand = myConnection.CreateCommand();
                myCommand.CommandText = sql;
                myCommand.CommandType = CommandType.Text;
                myCommand.Parameters.AddWithValue("@datum", cDate);
                myCommand.ExecuteNonQuery();
                myCommand.Dispose();

            } catch (SQLiteException sqlex) {
                var logger = new ErrorLogger.ErrorLogger ();
                logger.WriteToErrorLog (sqlex.Message, sqlex.StackTrace, sqlex.InnerException + "sqlite SetUsagesSend");
            } catch (Exception ex) {
                var logger = new ErrorLogger.ErrorLogger ();
                logger.WriteToErrorLog (ex.Message, ex.StackTrace, ex.InnerException + "sqlite SetUsagesSend");
            } finally {
                myConnection.Close();
            }
        }

        public void CalculateTotals()
        {
            var myConnection = new SQLiteConnection();
            try {
                String datastore = Path.Combine(Path.GetDirectoryName(EssaverIniFile.DatabaseLocation), "essaver.sqlite");
                myConnection.ConnectionString = "Data Source=" + datastore + ";New=True;Compress=True;Synchronous=Off";
                myConnection.Open();
                // An aggregate query without GROUP BY returns one row, with NULL sums when
                // tblusages is empty. The row-count check therefore normally passes, and the
                // emptiness test below decides the outcome.
                var sql = "SELECT sum(monitortime) as totalusertime, sum(idletime) as totalidletime, " +
                          "sum(savingstime) as totalsavingstime, sum(savehardware) as totalsavehardware, sum(saveprocesses) as totalsaveprocesses, " +
                          "sum(saveusers) as totalsaveusers, sum(usagehardware) as TotalUsageHardware, sum(usageprocess) as TotalUsageProcess, sum(usageusers) as TotalUsageUsers from tblusages;";

                var dataAdapter = new SQLiteDataAdapter (sql, myConnection);
                var tblget = new DataTable();
                dataAdapter.Fill (tblget);
                if (tblget.Rows.Count == 1) {
                    // DBNull turns into an empty string, so an empty table takes the else branch.
                    // The single & evaluates all three tests. Only the saving columns are tested
                    // here, while the usage columns are converted without a check.
                    if (tblget.Rows [0] ["totalsaveprocesses"].ToString().Length > 0 & tblget.Rows [0] ["totalsavehardware"].ToString().Length > 0 &
                        tblget.Rows [0] ["totalsaveusers"].ToString().Length > 0) {
                        TotalSaveprocessorkwh = Convert.ToDouble (tblget.Rows [0] ["totalsaveprocesses"]);
                        TotalSavehardwarekwh = Convert.ToDouble (tblget.Rows [0] ["totalsavehardware"]);
                        TotalSaveusertijd = Convert.ToDouble (tblget.Rows [0] ["totalsaveusers"]);
                        TotalUsageHardware = Convert.ToDouble (tblget.Rows [0] ["TotalUsageHardware"]);
                        TotalUsageProcess = Convert.ToDouble (tblget.Rows [0] ["TotalUsageProcess"]);
                        TotalUsageUsers = Convert.ToDouble (tblget.Rows [0] ["TotalUsageUsers"]);

                        var essaverFunctions = ESSaverInfo.ESSaverFunctions.Instance;
                        // Passes the sum of the three savings in one call; for example, sums of
                        // 1.5, 2.0 and 0.25 pass 3.75.
                        var totals = essaverFunctions.ConvertUsages (TotalSavehardwarekwh + TotalSaveprocessorkwh + TotalSaveusertijd);
                        // Math.Abs drops any sign before writing, and the invariant culture keeps
                        // a dot as separator. A KWH of -3.75 is stored as "3.7500"; carbon and
                        // euro get two decimals, so 1.234 becomes "1.23".
                        EssaverIniFile.IniWriteValue (ESSaverSingleton.REGSECTION_TOTALS, ESSaverSingleton.REGVALUE_KWH, Math.Abs (totals.KWH).ToString ("0.0000", CultureInfo.InvariantCulture));
                        EssaverIniFile.IniWriteValue (ESSaverSingleton.REGSECTION_TOTALS, ESSaverSingleton.REGVALUE_CARBON, Math.Abs (totals.Carbon).ToString ("0.00", CultureInfo.InvariantCulture));
                        EssaverIniFile.IniWriteValue (ESSaverSingleton.REGSECTION_TOTALS, ESSaverSingleton.REGVALUE_EURO, Math.Abs (totals.Euro).ToString ("0.00", CultureInfo.InvariantCulture));
                    } else {
                        TotalSaveprocessorkwh = 0.0;
                        TotalSavehardwarekwh = 0.0;
                        TotalSaveusertijd = 0;
                        TotalUsageHardware = 0.0;
                        TotalUsageProcess = 0.0;
                        TotalUsageUsers = 0.0;
                    }
                }
            } catch (SQLiteException sqlex) {
                var logger = new ErrorLogger.ErrorLogger ();
                logger.WriteToErrorLog (sqlex.Message, sqlex.StackTrace, sqlex.InnerException + "sqlite open usages in the report");
            } catch (Exception ex) {
                var logger = new ErrorLogger.ErrorLogger ();
                logger.WriteToErrorLog (ex.Message, ex.StackTrace, ex.InnerException + "sqlite open usages in the report");
            } finally {
                myConnection.Close();
            }
        }

        /// <summary>
        /// Adding a usage DATASET
        /// </summary>
        /// <param name="usageHardware"></param>
        /// <param name="usageProcesses"></param>
        /// <param name="usageUsers"></param>
        /// <param name="saveHardware"></param>
        /// <param name="saveProcesses"></param>
        /// <param name="saveUsers"></param>
        /// <param name="monitorTime"></param>
        /// <param name="idleTime"></param>
        /// <param name="savingsTime"></param>
        /// <param name="SaveSetting"></param>
        public void AddUsage(double usageHardware, double usageProcesses, double usageUsers, double saveHardware, double saveProcesses,
                             double saveUsers, int monitorTime, int idleTime, int savingsTime, double SaveSetting)
        {
            var myConnection = new SQLiteConnection();
            try {
                // Be sure we are in the second day and not in yesterday
                //Current date 30-1-2010 but in the new day it becomes 31-1-2010
                //So in the new day is mistakenly saved.
                //--> save it one day eariler

                String datastore = Path.Combine(Path.GetDirectoryName(EssaverIniFile.DatabaseLocation), "essaver.sqlite");
                myConnection.ConnectionString = "Data Source=" + datastore + ";New=True;Compress=True;Synchronous=Off";
                myConnection.Open();

                String cDate;
                // 86400 is the number of seconds in a day. A call carrying a full day is booked on
                // yesterday's date, and every other call on today's.
                if (monitorTime == 86400) {
                    cDate = EssaverIniFile.FormatESSaverDatetime (DateTime.Now.AddDays (-1), true); //date->yesterday
                } else {
                    cDate = EssaverIniFile.FormatESSaverDatetime (DateTime.Now, true);
                }
                var sql = "SELECT COUNT(*) as Aantal from tblusages where datum = @datum";


                var dataAdapter = new SQLiteDataAdapter (sql, myConnection);
                dataAdapter.SelectCommand.Parameters.AddWithValue ("@datum", cDate);
                var tblget = new DataTable();
                dataAdapter.Fill (tblget);
                // The count is compared as text, so only a count of exactly zero creates the day's
                // row; any other count adds to the existing one.
                if (tblget.Rows [0] ["Aantal"].ToString() == "0") {
                    // Amounts get eight decimals in the invariant culture, so 0.5 becomes
                    // "0.50000000" whatever the thread's culture, while time values
                    // and SaveSetting are rounded to whole numbers. UserName, Organisation and
                    // SaveSetting are written only here, so later calls for the same day keep
                    // their first values.
                    sql = "insert into tblUsages(UserName, Organisation, Datum, UsageHardware, UsageProcess, UsageUsers, SaveHardware, SaveProcesses, " +
                          "SaveUsers, MonitorTime, IdleTime, SavingsTime, SaveSetting, SentToWeb) " +
                          "Values(@userName, @organisation, @datum " +
                          ", '" +
                          usageHardware.ToString("0.00000000", CultureInfo.InvariantCulture) + "', " +
                          "'" + usageProcesses.ToString("0.00000000", CultureInfo.InvariantCulture) + "', " +
                          "'" + usageUsers.ToString("0.00000000", CultureInfo.InvariantCulture) + "', " +
                          "'" + saveHardware.ToString("0.00000000", CultureInfo.InvariantCulture) + "', " +
                          "'" + saveProcesses.ToString("0.00000000", CultureInfo.InvariantCulture) + "', " +
                          "'" + saveUsers.ToString("0.00000000", CultureInfo.InvariantCulture) + "', " + monitorTime.ToString("0", CultureInfo.InvariantCulture) + ", " +
                          idleTime.ToString("0", CultureInfo.InvariantCulture) + ", " + savingsTime.ToString("0", CultureInfo.InvariantCulture) + ", " + SaveSetting.ToString("0", CultureInfo.InvariantCulture) + ", 0" +
                          ")";

                    var myCommand = myConnection.CreateCommand();
                    myCommand.CommandText = sql;
                    myCommand.CommandType = CommandType.Text;
                    myCommand.Parameters.AddWithValue("@userName", EssaverIniFile.UserName ?? string.Empty);
                    myCommand.Parameters.AddWithValue("@organisation", EssaverIniFile.Organisation ?? string.Empty);
                    myCommand.Parameters.AddWithValue("@datum", cDate);
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                } else {
                    // Adds each delta to the stored column, with SQLite converting the quoted text
                    // to a number for the addition. For example, monitortime 3600 plus a call with
                    // 60 gives 3660. SentToWeb and SaveSetting are left as they are, so a day
                    // already marked sent stays marked after more is added.
                    sql = "update tblUsages set UsageHardware = UsageHardware + '"
                          + usageHardware.ToString("0.00000000", CultureInfo.InvariantCulture)
                          + "' , UsageProcess = UsageProcess + '" + usageProcesses.ToString("0.00000000", CultureInfo.InvariantCulture) + "' , UsageUsers = UsageUsers + '" + usageUsers.ToString("0.00000000", CultureInfo.InvariantCulture)
                          + "' , SaveHardware = SaveHardware + '" + saveHardware.ToString("0.00000000", CultureInfo.InvariantCulture) + "' , SaveProcesses = SaveProcesses + '" + saveProcesses.ToString("0.00000000", CultureInfo.InvariantCulture)
                          + "' , SaveUsers = SaveUsers + '" + saveUsers.ToString("0.00000000", CultureInfo.InvariantCulture) + "', monitortime = monitortime + " + monitorTime.ToString("0", CultureInfo.InvariantCulture) + " , idletime = idletime + " +
                          idleTime.ToString("0", CultureInfo.InvariantCulture) + " , savingstime = savingstime + " + savingsTime.ToString("0", CultureInfo.InvariantCulture) + " where datum = @datum ";

                    var myCommand = myConnection.CreateCommand();
                    myCommand.CommandText = sql;
                    myCommand.CommandType = CommandType.Text;
                    // Every row carrying this datum receives the increment.
                    myCommand.Parameters.AddWithValue("@datum", cDate);
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();

                }

            } catch (SQLiteException sqlex) {
                var logger = new ErrorLogger.ErrorLogger ();
                logger.WriteToErrorLog (sqlex.Message, sqlex.StackTrace, sqlex.InnerException + "sqlite Add Usage");
            } catch (Exception ex) {
                var logger = new ErrorLogger.ErrorLogger ();
                logger.WriteToErrorLog (ex.Message, ex.StackTrace, ex.InnerException + "sqlite Add Usage general exception");
            } finally {
                myConnection.Close();
            }
        }


        /// <summary>
        /// Get usages for the screen updates
        /// </summary>
        /// <returns></returns>
        public UsagesStruct GetTodaysUsage()
        {
            // MonitorTime, UsageUsers, UsageHardware, UsageProcess
            UsagesStruct usagesResult;
            // These zero defaults are what the caller receives when today has no row or when the
            // read fails before any field is set.
            usagesResult.MonitorTime = 0;
            usagesResult.UsageUsers = 0.0;
            usagesResult.UsageHardware = 0.0;
            usagesResult.UsageProcess = 0.0;

            var myConnection = new SQLiteConnection();
            try {
                String datastore = Path.Combine(Path.GetDirectoryName(EssaverIniFile.DatabaseLocation), "essaver.sqlite");
                myConnection.ConnectionString = "Data Source=" + datastore + ";New=True;Compress=True;Synchronous=Off";
                myConnection.Open();

                // Reads today's date only, so a full day that AddUsage booked on yesterday is not
                // returned here.
                var cDate = EssaverIniFile.FormatESSaverDatetime(DateTime.Now, true);
                var sql = "SELECT * from tblusages where datum = @datum";


                var dataAdapter = new SQLiteDataAdapter (sql, myConnection);
                dataAdapter.SelectCommand.Parameters.AddWithValue ("@datum", cDate);
                var tblget = new DataTable();
                dataAdapter.Fill (tblget);
                // Only the first matching row is read. Fields are assigned one at a time, so a
                // conversion that fails part way leaves the earlier fields set and the later ones
                // at zero.
                if (tblget.Rows.Count > 0) {
                    usagesResult.MonitorTime = Convert.ToInt32(tblget.Rows[0]["MonitorTime"]);
                    usagesResult.UsageHardware = Convert.ToDouble(tblget.Rows[0]["UsageHardware"]);
                    usagesResult.UsageUsers = Convert.ToDouble(tblget.Rows[0]["UsageUsers"]);
                    usagesResult.UsageProcess = Convert.ToDouble(tblget.Rows[0]["UsageProcess"]);
                }

            } catch (SQLiteException sqlex) {
                var logger = new ErrorLogger.ErrorLogger ();
                logger.WriteToErrorLog (sqlex.Message, sqlex.StackTrace, sqlex.InnerException + "sqlite Get Usages");
            } catch (Exception ex) {
                var logger = new ErrorLogger.ErrorLogger ();
                logger.WriteToErrorLog (ex.Message, ex.StackTrace, ex.InnerException + "sqlite GetUsages");
            } finally {
                myConnection.Close();
            }
            return usagesResult;
        }

        /// <summary>
        /// Calculate the usages of kwh, carbon and euro.
        /// Never write the intermediate results to the database, it's verifyable anyway
        /// </summary>
        /// <param name="numberofseconds"></param>
        /// <param name="watts"></param>
        public void CalculateUsages(Double numberofseconds, double watts)
        {
            // If the settings singleton is null, the exception is logged after KiloWattUsage is
            // already updated, while the carbon and euro properties keep their old values.
            try {
                // Converts watts to kilowatts and seconds to hours; 100 W over 1800 s gives 0.1 ×
                // 0.5 = 0.05 kWh.
                KiloWattUsage = (watts / 1000.0) * (numberofseconds / (60.0 * 60));
                // CarbonPerKwh is scaled by 0.001, so with a CarbonPerKwh of 500 the 0.05 kWh
                // above gives 0.025.
                CarbonUsage = KiloWattUsage * (EssaverIniFile.CarbonPerKwh * 0.001);
                // With EuroPerKwh 0.20 in the settings, the same 0.05 kWh gives 0.01.
                EuroUsage = KiloWattUsage * EssaverIniFile.EuroPerKwh;
            } catch (Exception ex) {
                var logger = new ErrorLogger.ErrorLogger ();
                logger.WriteToErrorLog (ex.Message, ex.StackTrace, ex.InnerException + "Calculate usages");
            }

        }
    }
}
