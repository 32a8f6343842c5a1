/*
 * Turns measured usage into watt estimates from a per-CPU characterisation table in the SQLite
 * database plus registry settings. One lazily created instance reads the database location and a
 * CPU benchmark figure on first access. LoadCharacterisation picks a CPU name through
 * CheckCPUType, reads that CPU's rows and fills three dictionaries keyed by CPU usage percentage.
 * FindWattUsage combines fixed formulas with the graphics dictionary to split a reading into CPU,
 * memory, graphics, NIC and GPU watts. Graphics watts therefore stay zero until
 * LoadCharacterisation has filled that dictionary.
 */
using System;
using System.Collections.Generic;

using ErrorLogger;
using System.Data.SQLite;
using System.Data;
using ESSaverProcess;
using System.ComponentModel;

namespace ESSaverProcess
{
    /// <summary>
    /// Link usages to energy consumption
    /// </summary>
    [Description("Link usages to energy consumption")]
    public class EnergyCharacterization
    {
        #region ------ variables and constants ------
        /// <summary>
        /// Fallback CPU name that CheckCPUType returns when the registry has no CPU type and the
        /// characteristics table has no rows.
        /// </summary>
        private const string StandardCPUType = "Intel(R) Core(TM)2 Duo CPU     P7350  @ 2.00GHz";

        /// <summary>
        /// Created on the first read of Instance. The constructor is private, so Instance is the
        /// only way to get an object.
        /// </summary>
        private static EnergyCharacterization _instance;

        //====== public variables ====================================
        public int CPUWatt;
        public int MemoryWatt, GraphicWatt;
        public string CPUDescription = string.Empty;
        public string MemoryDescription = string.Empty;
        public string GraphicDescription = string.Empty;
        /// <summary>
        /// Keyed by CPU usage percentage from tblCharacteristics. Within this class, only
        /// GraphicDictionary is read, by FindWattUsage.
        /// </summary>
        public Dictionary<int, double> CpuDictionary = new Dictionary<int, double>();
        public Dictionary<int, double> MemoryDictionary = new Dictionary<int, double>();
        public Dictionary<int, double> GraphicDictionary = new Dictionary<int, double>();

        private readonly string DatabaseLocation = string.Empty;

        /// <summary>
        /// Field initialisers run before the constructor body. A non-numeric value, or one outside
        /// the Int16 range, makes this conversion throw, so Instance fails on first use.
        /// </summary>
        private int CPUBenchmark = System.Convert.ToInt16(RegistryReader.GetStringRegistryValue("CHARACTERIZATION", "CPUBENCHMARK", "2500"));
        #endregion ------ variables and constants ------

        #region ------ constructor ------

        private EnergyCharacterization()
        {
            DatabaseLocation = IniReadValue("FILELOCATIONS", "DatabaseLocation", string.Empty, false);
        }



        #endregion ------ constructor ------

        public static EnergyCharacterization Instance
        {
            get { return _instance ?? (_instance = new EnergyCharacterization()); }
        }

        #region ------ methods ------

        /// <summary>
        /// Fast acces to read INI file sections.
        /// </summary>
        /// <param name="Section">name of the section: eg [SECTION]</param>
        /// <param name="Key">name of the key in the section</param>
        /// <param name="Default">Default value when section was not found, returned if no value is found</param>
        /// <param name="isNumeric">converts an empty value to '0'</param>
        /// <returns>Sting value of the key</returns>
        public string IniReadValue(string Section, string Key, string Default, Boolean isNumeric)
        {
            // A missing key yields Default. With isNumeric true, an empty result, whether stored
            // or defaulted, becomes "0"; otherwise it stays empty.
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

        /// <summary>
        /// Example with CPUBenchmark 2500: a cpuusagepercentage of 37.6 rounds to 38, giving 38 ×
        /// 0.01 × 2500 × 0.047 = 44.65 CPU watts. Memory 500000 gives 500000 / 1000000 × 0.76 =
        /// 0.38 watts. A gpu of 0.2 gives 37.6 × 0.01 × 0.2 × 50 = 3.76 watts. Graphics watts come
        /// from the dictionary entry for graphicsusagepercentage and stay 0 when that exact key is
        /// absent.
        /// </summary>
        public UsageCPUMemoryGraphics FindWattUsage(double cpuusagepercentage, int graphicsusagepercentage, double memory, double nic, double gpu)
        {
            UsageCPUMemoryGraphics watt;

            // Every field is zeroed first so the struct is fully assigned. If an exception is
            // thrown part way through, the fields not yet computed come back as zero.
            watt.CPUPercentage = 0;
            watt.MemoryWatt = 0;
            watt.GraphicsWatt = 0;
            watt.CPUWatt = 0;
            watt.NICWatt = 0;
            watt.GPUWatt = 0;
            watt.TotalWatt = 0;

            try
            {
                // Math.Round rounds halves to even, so 2.5 becomes 2. A value outside the Int16
                // range throws here and is caught below.
                int rounded = Convert.ToInt16(Math.Round(cpuusagepercentage));
                watt.CPUPercentage = rounded;
                watt.CPUWatt = rounded * 0.01 * 40;
                //we benchmarked the programs cpubenchmark maximal on 2500 wie 22W. first cpu row can be replaced but should be more generic
                watt.CPUWatt = rounded * 0.01 * CPUBenchmark * 0.047;


                if (GraphicDictionary.ContainsKey(graphicsusagepercentage)) watt.GraphicsWatt = GraphicDictionary[graphicsusagepercentage];
                watt.MemoryWatt = memory / 1000000 * 0.76;
                watt.NICWatt = CalculateNICWattUsage(nic);
                watt.GPUWatt = cpuusagepercentage * 0.01 * gpu * 50;
                // The total is the plain sum of the five parts. The NIC figure enters unchanged,
                // because CalculateNICWattUsage returns its input as it is.
                watt.TotalWatt = watt.CPUWatt + watt.GPUWatt + watt.GraphicsWatt + watt.MemoryWatt + watt.NICWatt;
            }
            catch (Exception er)
            {
                ErrorLogger.ErrorLogger errorLog = new ErrorLogger.ErrorLogger();
                errorLog.WriteToErrorLog(er.Message, er.StackTrace, "XMLCharacterisations.UpdateCPUMemoryGraphics");
            }
            return watt;
        }

        private double CalculateNICWattUsage(double nic)
        {
            return nic;
        }


        /// <summary>
        /// Loads all characterisations from a file in a database. Is used in Essaver.info as wel.
        /// </summary>
        public void LoadCharacterisation()
        {
            SQLiteConnection sqlcon = new SQLiteConnection();
            try
            {
                string CPUType = CheckCPUType();

                string pathName = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(DatabaseLocation), "essaver.sqlite");
                sqlcon.ConnectionString = "Data Source=" + pathName + ";New=True;Compress=True;Synchronous=Off";

                sqlcon.Open();

                string sql = "SELECT CPUWatt, CPUUsage, Watt FROM tblCharacteristics where cpuname = @cpuname order by cpuusage";
                var dataAdapter = new SQLiteDataAdapter(sql, sqlcon);
                dataAdapter.SelectCommand.Parameters.AddWithValue("@cpuname", CPUType);

                var CharTable = new DataTable();
                //load into datatable to be fast..
                dataAdapter.Fill(CharTable);

                if (CharTable.Rows.Count > 0)
                {
                    for (int i = 0; i < CharTable.Rows.Count; i++)
                    {
                        // Each row is keyed by CPUUsage. The CPU entry is Watt minus CPUWatt, the
                        // memory entry is CPUWatt, and the graphics entry is a tenth of Watt made
                        // positive. For example, Watt 30 and CPUWatt 12 at usage 50 give 18, 12
                        // and 3. Dictionary.Add throws on a usage already present, so a duplicate
                        // row or a second call stops loading at that point; earlier entries are
                        // kept and the error is logged.
                        CpuDictionary.Add(Convert.ToInt16(CharTable.Rows[i]["CPUUsage"]),
                        Convert.ToDouble(CharTable.Rows[i]["Watt"]) - Convert.ToDouble(CharTable.Rows[i]["CPUWatt"]));
                        MemoryDictionary.Add(Convert.ToInt16(CharTable.Rows[i]["CPUUsage"]),
                            Convert.ToDouble(CharTable.Rows[i]["CPUWatt"]));
                        GraphicDictionary.Add(Convert.ToInt16(CharTable.Rows[i]["CPUUsage"]),
                        Math.Abs(Convert.ToDouble(CharTable.Rows[i]["Watt"]) * 0.1));
                    }
                }
            }
            catch (SQLiteException er)
            {
                ErrorLogger.ErrorLogger errorLog = new ErrorLogger.ErrorLogger();
                errorLog.WriteToErrorLog(er.Message, er.StackTrace, er.InnerException + "sqlite load characteristics");
            }
            catch (Exception er)
            {
                ErrorLogger.ErrorLogger errorLog = new ErrorLogger.ErrorLogger();
                errorLog.WriteToErrorLog(er.Message, er.StackTrace, er.InnerException + "sqlite load characteristics");
            }
            finally
            {
                sqlcon.Close();
            }
        }

        /// <summary>
        /// The methods checks if there is a valid CPU name in the registry. We're using that as a key to load the correct characterisations.
        /// </summary>
        /// <returns></returns>
        private string CheckCPUType()
        {
            // A blank or whitespace-only registry value triggers the database lookup. A non-blank
            // value is returned as it is.
            string cpuType = RegistryReader.GetStringRegistryValue("CHARACTERIZATION", "CPUTYPE", string.Empty);
            if (cpuType.Trim().Length == 0)
            {
                SQLiteConnection sqlcon = new SQLiteConnection();
                try
                {
                    string pathName = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(DatabaseLocation), "essaver.sqlite");
                    sqlcon.ConnectionString = "Data Source=" + pathName + ";New=True;Compress=True;Synchronous=Off";

                    sqlcon.Open();
                    string s = string.Empty;

                    var sqlcmd = sqlcon.CreateCommand();
                    sqlcmd.CommandText = @"select count(*) from tblCharacteristics order by cpuusage";
                    sqlcmd.CommandType = CommandType.Text;

                    // The row count decides between the stored name and the fallback. With no
                    // rows, the second query yields null, which Convert.ToString turns into an
                    // empty string that is then not used.
                    int cntr = System.Convert.ToInt32(sqlcmd.ExecuteScalar());
                    // The stored CPU with the lowest usage row names the characteristics to load.
                    sqlcmd.CommandText = @"select cpuname from tblCharacteristics order by cpuusage limit 1";
                    s = System.Convert.ToString(sqlcmd.ExecuteScalar());

                    sqlcmd.Dispose();
                    if (cntr > 0)
                    {
                        cpuType = s;
                    }
                    else
                    {
                        cpuType = StandardCPUType;
                    }
                }
                catch (Exception er)
                {
                    // On failure, the blank registry value is returned, so LoadCharacterisation
                    // then queries for an empty CPU name.
                    ErrorLogger.ErrorLogger errorLog = new ErrorLogger.ErrorLogger();
                    errorLog.WriteToErrorLog(er.Message, er.StackTrace, er.InnerException + "Check Existance of CPU type");
                }
                finally
                {
                    sqlcon.Close();
                }
            }


            return cpuType;
        }


        #endregion ------ methods ------
    }

}
