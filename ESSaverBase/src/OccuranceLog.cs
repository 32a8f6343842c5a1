using System;
using System.Data;
using System.Data.SQLite;
using System.Globalization;
using System.IO;
using System.Threading;
using ErrorLogger;
using ESSaverInfo;
using ESSaverProcess;

namespace ESSaverBase
{
    /// <summary>
    /// Class for handling al occurances of activities save for Essaver
    /// </summary>
    public sealed class OccuranceLog
    {
        private readonly string strCulture = RegistryReader.GetStringRegistryValue("CONFIGURATION", "Language", "en-US");

        // static
        private static OccuranceLog _instance;

        /// <summary>
        /// This stays null if the constructor catches an error. Later methods then fail inside
        /// their own try blocks and only log.
        /// </summary>
        public ESSaverSingleton EssaverIniFile;      

        /// <summary>
        /// Constructor for the OccuranceLog class
        /// </summary>
        private OccuranceLog()
        {
            try
            {
                // This sets the culture of the thread that first reads Instance, which affects all
                // formatting on that thread.
                Thread.CurrentThread.CurrentCulture = new CultureInfo(strCulture);
                Thread.CurrentThread.CurrentUICulture = new CultureInfo(strCulture); 
                EssaverIniFile = ESSaverSingleton.Instance;
            }
            catch (Exception exception)
            {
                ErrorLogger.ErrorLogger errorLogger = new ErrorLogger.ErrorLogger();
                errorLogger.WriteToErrorLog(exception.Message, exception.StackTrace , exception.InnerException + "Constructor Occuranclog");
            }

        }

        /// <summary>
        /// static public method to return the current instance
        /// </summary>
        public static OccuranceLog Instance
        {
            // The instance is created on first access, and no lock is taken around the creation.
            get { return _instance ?? (_instance = new OccuranceLog()); }
        }

        /// <summary>
        /// Class to update the record that occured because of the locking of the pc by the user
        /// </summary>
        public void UpdateLockedRecord()
        {
            // The connection is created before the try, so the finally block can close it even
            // when opening fails.
            SQLiteConnection conn = new SQLiteConnection();
            try
            {
                // The database is essaver.sqlite in the folder of DatabaseLocation, not the file
                // that DatabaseLocation names.
                string path = Path.Combine(Path.GetDirectoryName(EssaverIniFile.DatabaseLocation), "essaver.sqlite");
                // Synchronous=Off lets SQLite return from writes without waiting for them to reach
                // disk.
                conn.ConnectionString = "Data Source=" + path + ";New=True;Compress=True;Synchronous=Off";
                conn.Open();

                // This finds the newest lock record whose duration is still 0. Datum is compared
                // as stored text, so "newest" follows the text order of the stored format.
                string command = "select datum from tbloccurancelog where savekind = 'Windows Locked: Hibernation/Suspend' and numberofseconds = 0 order by datum desc LIMIT 1";

                SQLiteDataAdapter da = new SQLiteDataAdapter(command, conn);
                DataTable dataTable = new DataTable();
                da.Fill(dataTable);
                if (dataTable.Rows.Count > 0) // there should be only 1!
                {
                    // get the datetime
                    string datum = dataTable.Rows[0]["datum"].ToString();
                    ESSaverSingleton essaverIniFile = ESSaverSingleton.Instance;
                    DateTime datetime = essaverIniFile.GetESSaverDateTime(datum, false);
                    DateTime now = DateTime.Now;
                    // This is the time from the lock to now. A lock written at 12:00 and read at
                    // 12:30 gives 1800 seconds.
                    TimeSpan ts = now.Subtract(datetime);
                    ESSaverFunctions essaverFunctions = ESSaverFunctions.Instance;

                    // The saving uses the combined power of the PC and the monitor.
                    KWHCarbonEuro kwhcarboneuro = essaverFunctions.CalculateSavings(ts.TotalSeconds,
                                                  essaverIniFile.PowerPC + essaverIniFile.PowerPCMonitor);

                    SQLiteCommand command2 = conn.CreateCommand();

                    // The value is rounded to the nearest second, with ties going to even, so
                    // 1800.5 becomes 1800.
                    int timeInSeconds = Convert.ToInt32(ts.TotalSeconds);
                    // The update matches the datum and the lock's savekind, as the select above does.
                    const string updateCom = "update tbloccurancelog set numberofseconds = @numberofseconds, Savedkwh = @savedkwh, savedcarbon = @savedcarbon , savedeuro = @savedeuro where datum = @datum and savekind = 'Windows Locked: Hibernation/Suspend'";

                    if (command2 != null)
                    {
                        command2.CommandType = CommandType.Text;
                        command2.CommandText = updateCom;
                        command2.Parameters.AddWithValue("@numberofseconds", timeInSeconds);
                        // The ten-decimal strings use the invariant culture, so SQLite reads them
                        // as numbers whatever the thread's culture.
                        command2.Parameters.AddWithValue("@savedkwh", kwhcarboneuro.KWH.ToString("0.0000000000", CultureInfo.InvariantCulture));
                        command2.Parameters.AddWithValue("@savedcarbon", kwhcarboneuro.Carbon.ToString("0.0000000000", CultureInfo.InvariantCulture));
                        command2.Parameters.AddWithValue("@savedeuro", kwhcarboneuro.Euro.ToString("0.0000000000", CultureInfo.InvariantCulture));
                        command2.Parameters.AddWithValue("@datum", datum);
                        command2.ExecuteNonQuery();
                    }
                    command2.Dispose();

                    // Running totals are added only after the update has run. An exception above
                    // skips them.
                    Usages usages = Usages.Instance;
                    usages.KiloWattSaved += kwhcarboneuro.KWH;
                    usages.CarbonHardwareSaved += kwhcarboneuro.Carbon;
                    usages.EuroSaved += kwhcarboneuro.Euro;
                }
            }
            catch (SQLiteException sqliteException)
            {
                ErrorLogger.ErrorLogger errorLogger = new ErrorLogger.ErrorLogger();
                errorLogger.WriteToErrorLog(sqliteException.Message, sqliteException.StackTrace, sqliteException.InnerException + "sqlite UpdateLockedRecord");
            }
            catch (Exception exception)
            {
                ErrorLogger.ErrorLogger errorLogger = new ErrorLogger.ErrorLogger();
                errorLogger.WriteToErrorLog(exception.Message, exception.StackTrace, exception.InnerException + "sqlite UpdateLockedRecord");
            }
            finally
            {
                // close the connection to prevent database locks
                conn.Close();
            }
        }

        /// <summary>
        /// Class to update or add new Occurrance record to database
        /// </summary>
        /// <param name="saveKind">string indicating which kind of save</param>
        /// <param name="numberOfSeconds">int of the number of seconds saved power</param>
        /// <param name="savedKWH">double value of saved power</param>
        /// <param name="savedCarbon">double value representing the amount of saved CO2</param>
        /// <param name="savedEuro">double value of saved Euros</param>
        /// <param name="nullifyTime">bool flag to zero out the date and time before saving (more readable in database)</param>
        public void FindAddUpdateOccuranceSQlite(string saveKind, int numberOfSeconds, double savedKWH, double savedCarbon,
                                                         double savedEuro, bool nullifyTime)
        {
            SQLiteConnection conn = new SQLiteConnection();
            try
            {
                string path = Path.Combine(Path.GetDirectoryName(EssaverIniFile.DatabaseLocation), "essaver.sqlite");
                conn.ConnectionString = "Data Source=" + path + ";New=True;Compress=True;Synchronous=Off";
                conn.Open();                
                string command = "SELECT * from tblOccuranceLog where datum = @datum and saveKind = @savekind";
                SQLiteCommand selectCommand = new SQLiteCommand(command, conn);
                // Rows are keyed by the formatted datum and saveKind. Calls that format to the
                // same datum and kind add to one row.
                selectCommand.Parameters.AddWithValue("@datum", EssaverIniFile.FormatESSaverDatetime(DateTime.Now, nullifyTime));
                // A null saveKind is stored and matched as an empty string in the select, the
                // insert and the update alike.
                selectCommand.Parameters.AddWithValue("@savekind", saveKind ?? string.Empty);

                SQLiteDataAdapter da = new SQLiteDataAdapter(selectCommand);
                DataTable dataTable = new DataTable();
                da.Fill(dataTable);
                // this means the record does not exist, so we need to make a new one, we should do this
                // every half an hour or day but doesn't really matter since fractions of hours are not
                // stored anyway
                if (dataTable.Rows.Count == 0) // do insert
                {
                    const string cmd = "insert into tblOccurancelog(UserName, Organisation, Datum, NumberOfSeconds, SaveKind, SavedKWH, SavedCarbon, SavedEuro) Values(@username, @organisation, @datum, @numberofseconds, @savekind, @savedkwh, @savedcarbon, @savedeuro)";

                    SQLiteCommand command2 = conn.CreateCommand();

                    if (command2 != null)
                    {
                        command2.CommandText = cmd;
                        command2.CommandType = CommandType.Text;
                        command2.Parameters.AddWithValue("@username", EssaverIniFile.UserName ?? string.Empty);
                        command2.Parameters.AddWithValue("@organisation", EssaverIniFile.Organisation ?? string.Empty);
                        command2.Parameters.AddWithValue("@datum", EssaverIniFile.FormatESSaverDatetime(DateTime.Now, nullifyTime));
                        command2.Parameters.AddWithValue("@numberofseconds", numberOfSeconds);
                        command2.Parameters.AddWithValue("@savekind", saveKind ?? string.Empty);
                        // Amounts are inserted as ten-decimal strings in the invariant culture.
                        command2.Parameters.AddWithValue("@savedkwh", savedKWH.ToString("0.0000000000", CultureInfo.InvariantCulture));
                        command2.Parameters.AddWithValue("@savedcarbon", savedCarbon.ToString("0.0000000000", CultureInfo.InvariantCulture));
                        command2.Parameters.AddWithValue("@savedeuro", savedEuro.ToString("0.0000000000", CultureInfo.InvariantCulture));
                        command2.ExecuteNonQuery();
                    }
                    command2.Dispose();
                }
                else
                {
                    // using parameters because of culture name mix up between datetime and floats.
                    SQLiteCommand command2 = conn.CreateCommand();
                    string datum = EssaverIniFile.FormatESSaverDatetime(DateTime.Now, nullifyTime);
                    // This adds to the stored values. A row at 600 seconds plus a call with 300
                    // ends at 900.
                    const string updateCommand = "update tblOccurancelog set numberofseconds = (numberofseconds + @numberofseconds), SavedKWH = (SavedKWH + @savedkwh), SavedCarbon = (SavedCarbon + @savedcarbon), savedeuro = (savedeuro + @savedeuro) where datum = @datum and saveKind = @savekind";

                    // create the parameters
                    SQLiteParameter numberOfSecondsP = new SQLiteParameter("@numberofseconds", DbType.Int32) { Value = numberOfSeconds };
                    SQLiteParameter savedKWHP = new SQLiteParameter("@savedkwh", DbType.Double) { Value = savedKWH };
                    SQLiteParameter savedCarbonP = new SQLiteParameter("@savedcarbon", DbType.Double) { Value = savedCarbon };
                    SQLiteParameter savedEuroP = new SQLiteParameter("@savedeuro", DbType.Double) { Value = savedEuro };
                    SQLiteParameter datetimeP = new SQLiteParameter("@datum", DbType.String) { Value = datum };
                    SQLiteParameter saveKindP = new SQLiteParameter("@savekind", DbType.String) { Value = saveKind ?? string.Empty };
                    // add the parameters
                    command2.Parameters.Add(numberOfSecondsP);
                    command2.Parameters.Add(savedKWHP);
                    command2.Parameters.Add(savedCarbonP);
                    command2.Parameters.Add(savedEuroP);
                    command2.Parameters.Add(datetimeP);
                    command2.Parameters.Add(saveKindP);

                    command2.CommandText = updateCommand;
                    command2.CommandType = CommandType.Text;
                    command2.ExecuteNonQuery();
                    // get rid of resources
                    command2.Dispose();
                }
            }
            catch (SQLiteException sqliteException)
            {
                ErrorLogger.ErrorLogger errorLogger = new ErrorLogger.ErrorLogger();
                errorLogger.WriteToErrorLog(sqliteException.Message, sqliteException.StackTrace, sqliteException.InnerException + "sqlite Add Occurrance");
            }
            catch (Exception exception)
            {
                ErrorLogger.ErrorLogger errorLogger = new ErrorLogger.ErrorLogger();
                errorLogger.WriteToErrorLog(exception.Message, exception.StackTrace, exception.InnerException + "Add Occurrance general exception");
            }
            finally
            {
                // close the connection to prevent database locks
                conn.Close();
            }
        }

        /// <summary>
        /// Struct so we can save hibernation saves immediately before saving them
        /// </summary>
        public struct HibernationSave
        {
            public double Carbon;
            public double Euro;
            public double KWH;
            public int TotalSeconds;
        }
    }
}
