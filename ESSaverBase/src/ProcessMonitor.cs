/*
 * Tracks power use for the machine and for each running process, and saves the per-process figures
 * to a SQLite database. CalculateWatt stores the current wattage, and UpdateFigures turns that
 * wattage into kWh for one refresh interval, so the wattage should be refreshed before each
 * update. GetProcessUsages merges each new WMI sample into ProcessList, keyed by process name and
 * ignoring case. SaveProcessUsages writes each entry's accumulated totals through
 * AddProcessUsageSQlite and then zeroes them, so each save carries only what was gathered since
 * the one before. Errors are written to the error log instead of being thrown to the caller.
 */
using System;
using System.Collections;
using System.Data.SQLite;
using ESSaverProcess;

namespace ESSaverBase
{
    public sealed class ProcessMonitor
    {

        /// <summary>
        /// Created on first read of Instance and reused after that; the private constructor keeps
        /// other code from making a second copy.
        /// </summary>
        private static ProcessMonitor _instance;

        /// <summary>
        /// Takes the settings singleton and the WMI counter singleton once, so every method shares
        /// the same configuration and sampler.
        /// </summary>
        private ProcessMonitor()
        {
            EssaverIniFile = ESSaverSingleton.Instance;
            wpc = WMIProcessCounters.Instance;

        }

        #region Properties
        /// <summary>
        /// Last wattage from CalculateWatt; UpdateFigures reads it to add energy for one interval.
        /// </summary>
        public double CurrentWattUsage;
        private const ProcessDataNew PROCESS_DATA_NOT_FOUND = null;
        public double TotalkWhUsage;
        public double TotalkWhUsageUserProcesses;
        public double TotalkWhSaved;
        public double TotalkWhSavedUserProcesses; 
        [System.ComponentModel.Description(" This is the sum of all the times that a shut down program has been deactivated. Eversince that time, a shut down process may be counted in this total")]
        public double SwitchedOffProcessTime;
        private readonly WMIProcessCounters wpc;


        public ESSaverSingleton EssaverIniFile;


       
        private CPUActivity cpuActivity = null;

        /// <summary>
        /// Holds WMIProcessData items, at most one per process name (compared trimmed and
        /// lower-cased), so totals build up across samples.
        /// </summary>
        public ArrayList ProcessList = new ArrayList();

        #endregion
        #region Methods
    
        public static ProcessMonitor Instance
        {
            get
            {

                if (_instance == null)
                {

                    _instance = new ProcessMonitor();

                }

                return _instance;

            }
        }

        /// <summary>
        /// Adds one refresh interval of energy to TotalkWhUsage. For example, RefreshProcesses 5000
        /// ms gives 5000/1000/3600 ≈ 0.001389 h, and at 200 W that adds 0.2 × 0.001389 ≈ 0.000278
        /// kWh.
        /// </summary>
        public void UpdateFigures()
        {

            double refreshMilliseconds = EssaverIniFile.RefreshProcesses;
            double converterMStoSeconds = 1000;
            double convertSecToHour = 3600;
            double refreshHours = refreshMilliseconds / converterMStoSeconds / convertSecToHour;
            //update the total kwh usage
            TotalkWhUsage = TotalkWhUsage + ((CurrentWattUsage / 1000) * refreshHours);

        }



        public void CalculateWatt()
        {
            try
            {
                // CPUActivity is fetched on first use and then kept in the field.
                if (cpuActivity == null)
                {

                    cpuActivity = CPUActivity.Instance;
                }

                // If this throws, the catch only logs, so CurrentWattUsage keeps its previous
                // value.
                CurrentWattUsage = cpuActivity.CalculateWatt();

            }

            catch (Exception e)
            {
                ErrorLogger.ErrorLogger err = new ErrorLogger.ErrorLogger();
                err.WriteToErrorLog(e.Message, e.StackTrace, "ProcessMonitor.CalculateWatt");

            }



        }
       

        public void GetProcessUsages()
        {

            try
            {


                System.Collections.ArrayList newProcessList;
                // The sampler fills a fresh list on each call; its items are either merged into
                // ProcessList or added to it.
                wpc.GetUsages(out newProcessList);


                bool doesExist = true;



                foreach (ESSaverProcess.WMIProcessData item in newProcessList)
                {
                   
                    // Reset for each sampled item; the inner loop sets it when a stored entry with
                    // the same name is found.
                    doesExist = false;
                        for (int i = 0; i < ProcessList.Count; i++)
                        {
                            // Names are trimmed and lower-cased on both sides, so "Chrome " and
                            // "chrome" go to the same entry.
                            if (item.ProcessName.Trim().ToLower() == ((ProcessList[i] as WMIProcessData).ProcessName.Trim().ToLower()))
                            {
                                // Memory, CPU and current values are replaced by the new sample,
                                // while the three totals are added to. The kWh total adds the
                                // sample's current kWh, and the carbon and euro totals add the
                                // sample's own totals.
                                doesExist = true;
                                //updating the olumn with the new information
                                (ProcessList[i] as WMIProcessData).Memory = item.Memory;
                                (ProcessList[i] as WMIProcessData).PercentProcessorTime = item.PercentProcessorTime;
                                (ProcessList[i] as WMIProcessData).KwhCurrent = item.KwhCurrent;
                                (ProcessList[i] as WMIProcessData).CarbonCurrent = item.CarbonCurrent;
                                (ProcessList[i] as WMIProcessData).EuroCurrent = item.EuroCurrent;
                                (ProcessList[i] as WMIProcessData).KWHTotal = (ProcessList[i] as WMIProcessData).KWHTotal + item.KwhCurrent;
                                (ProcessList[i] as WMIProcessData).CarbonTotal = (ProcessList[i] as WMIProcessData).CarbonTotal + item.CarbonTotal;
                                (ProcessList[i] as WMIProcessData).EuroTotal = (ProcessList[i] as WMIProcessData).EuroTotal + item.EuroTotal;
                                // Stops at the first match, so only one stored entry is updated
                                // per sampled item.
                                break;
                            }

                        }

                        if (!doesExist)
                        {
                            // An unseen process is stored as the sampled object itself, with
                            // whatever totals it came with.
                            ProcessList.Add(item);
                        }
                    

                }
            }
            catch (Exception e)
            {

                ErrorLogger.ErrorLogger err = new ErrorLogger.ErrorLogger();
                // An exception stops the merge partway, and items merged before it keep their
                // changes.
                err.WriteToErrorLog(e.Message, e.StackTrace, "Processmonitor GetUsages");



            }


        }

        public void SaveProcessUsages()
        {

            try
            {
                TimeSpan timeSpan;

                foreach (ESSaverProcess.WMIProcessData item in ProcessList)
                {
                    timeSpan = DateTime.Now - item.StartDate;
                    // The entry's totals are written as a delta that is added to its row.
                    AddProcessUsageSQlite(item, System.Convert.ToInt32( timeSpan.TotalSeconds));
                    // The saved totals are in the row now, so the next save adds only what comes after.
                    item.KWHTotal = 0;
                    item.CarbonTotal = 0;
                    item.EuroTotal = 0;
                }
            }
            catch (Exception e)
            {
                ErrorLogger.ErrorLogger err = new ErrorLogger.ErrorLogger();
                err.WriteToErrorLog(e.Message, e.StackTrace, "Processmonitor Save");
            }


        }

        /// <summary>
        /// Adds one per call, so the total counts calls and not measured time.
        /// </summary>
        public void UpdateShutdownProcessTimes()
        {
            SwitchedOffProcessTime = SwitchedOffProcessTime + 1;

        }

       

        private void AddProcessUsageSQlite(ESSaverProcess.WMIProcessData process, int duration)
        {
            // Created outside the try so that the finally block can close it on every path.
            SQLiteConnection myConnection = new SQLiteConnection();

            try
            {
                // Sets the culture of the whole calling thread, and it stays set after this method
                // returns. Because of this, the later CurrentCulture formatting gives the same
                // invariant text as the insert branch.
                System.Threading.Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;
                System.Threading.Thread.CurrentThread.CurrentUICulture = System.Globalization.CultureInfo.InvariantCulture;

                // The SQLite file is placed in the folder of the configured database location. For
                // example, a location of C:\data\old.db gives C:\data\essaver.sqlite.
                string myDatabaseFile = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(EssaverIniFile.DatabaseLocation), "essaver.sqlite");
                myConnection.ConnectionString = "Data Source=" + myDatabaseFile + ";New=True;Compress=True;Synchronous=Off";

                myConnection.Open();

                string addDate = EssaverIniFile.FormatESSaverDatetime(DateTime.Now, true);

                // A parameterised lookup by exact process name decides whether to insert a new row
                // or add to an existing one.
                string query = "SELECT * from tblProcessUsages where processname = @processName ";
                SQLiteDataAdapter ad = new SQLiteDataAdapter(query, myConnection);
                ad.SelectCommand.Parameters.AddWithValue("@processName", process.ProcessName);
                System.Data.DataTable dt = new System.Data.DataTable();

                ad.Fill(dt);
                ad.Dispose();

                // No row yet: a new row is inserted with the current totals and the same timestamp
                // as both first and last date.
                if (dt.Rows.Count == 0)
                {
                    //if the process does not exist insert a new process
                    string query2 = "insert into tblProcessUsages(UserName, Organisation, FirstDatum, ProcessName, Memory, KWHTotal, CarbonTotal, EuroTotal, CPUCurrent, lastdatum) Values(@userName, @organisation, @firstDatum, @processName, @memory, @kwhTotal, @carbonTotal, @euroTotal, @cpuCurrent, @lastDatum)";

                    SQLiteCommand comm = myConnection.CreateCommand();

                    comm.CommandText = query2;
                    comm.CommandType =  System.Data.CommandType.Text;
                    comm.Parameters.AddWithValue("@userName", EssaverIniFile.UserName);
                    comm.Parameters.AddWithValue("@organisation", EssaverIniFile.Organisation);
                    comm.Parameters.AddWithValue("@firstDatum", EssaverIniFile.FormatESSaverDatetime(DateTime.Now, true));
                    comm.Parameters.AddWithValue("@processName", process.ProcessName);
                    comm.Parameters.AddWithValue("@memory", process.Memory.ToString());
                    comm.Parameters.AddWithValue("@kwhTotal", process.KWHTotal.ToString("0.00000000", System.Globalization.CultureInfo.InvariantCulture));
                    comm.Parameters.AddWithValue("@carbonTotal", process.CarbonTotal.ToString("0.00000000", System.Globalization.CultureInfo.InvariantCulture));
                    comm.Parameters.AddWithValue("@euroTotal", process.EuroTotal.ToString("0.00000000", System.Globalization.CultureInfo.InvariantCulture));
                    comm.Parameters.AddWithValue("@cpuCurrent", process.CPUCurrent.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture));
                    comm.Parameters.AddWithValue("@lastDatum", addDate);
                    comm.ExecuteNonQuery();
                    comm.Dispose();
                }
                else
                {

                    // An existing row keeps its first date. Only the totals are added to, while
                    // memory, CPU and last date are overwritten.
                    string addDate2 = EssaverIniFile.FormatESSaverDatetime(DateTime.Now, false);
                    //if the process exists, add the time
                    string query2 = "update tblProcessUsages set KWHTotal = KWHTotal + @kwhTotal , CarbonTotal = CarbonTotal + @carbonTotal , EuroTotal = EuroTotal + @euroTotal, Memory = @memory, CPUCurrent = @cpuCurrent, LastDatum = @lastDatum where ProcessName = @processName ";

                SQLiteCommand comm2 = myConnection.CreateCommand();
              
                comm2.CommandText = query2;
                comm2.CommandType =  System.Data.CommandType.Text;
                comm2.Parameters.AddWithValue("@kwhTotal", process.KWHTotal.ToString("0.00000000", System.Globalization.CultureInfo.CurrentCulture));
                comm2.Parameters.AddWithValue("@carbonTotal", process.CarbonTotal.ToString("0.00000000", System.Globalization.CultureInfo.CurrentCulture));
                comm2.Parameters.AddWithValue("@euroTotal", process.EuroTotal.ToString("0.00000000", System.Globalization.CultureInfo.CurrentCulture));
                comm2.Parameters.AddWithValue("@memory", process.Memory.ToString("0", System.Globalization.CultureInfo.CurrentCulture));
                comm2.Parameters.AddWithValue("@cpuCurrent", process.CPUCurrent.ToString("0.00", System.Globalization.CultureInfo.CurrentCulture));
                comm2.Parameters.AddWithValue("@lastDatum", addDate2);
                comm2.Parameters.AddWithValue("@processName", process.ProcessName);
                comm2.ExecuteNonQuery();
                comm2.Dispose();
                }

                 
            }
            catch (System.Data.SQLite.SQLiteException s)
            {
                ErrorLogger.ErrorLogger err = new ErrorLogger.ErrorLogger();
                // SQLite errors are logged apart from other exceptions, with the inner exception
                // added to the source text.
                err.WriteToErrorLog(s.Message, s.StackTrace, s.InnerException + "sqlite Add AddProcessUsageSQlite");

            }
            catch (Exception e)
            {
                ErrorLogger.ErrorLogger err = new ErrorLogger.ErrorLogger();
                err.WriteToErrorLog(e.Message, e.StackTrace, e.InnerException + "AddProcessUsageSQlite general exeption");
            }
            finally
            {

                // Runs after success or a logged error, so a connection opened for one call is not
                // left open.
                myConnection.Close();
            }



        }
                
        #endregion
    }



}
