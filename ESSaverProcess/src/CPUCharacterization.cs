using System;
using System.IO;
using System.Collections.Generic;
using System.Reflection;
using System.Diagnostics;
using ErrorLogger;

namespace ESSaverProcess
{
    /// <summary>
    /// This class tries to compare the announced CPU type with a list of available benchmarks, so we can extract the TDP
    /// Of a 100 Passmark CPU, the default value will be used = 2900.
    /// </summary>
    public class CPUCharacterization
    {
        private List<string> cpuList = new List<string>();
   
        const int StandardCPUBenchmark = 2900;

        /// <summary>
        /// Returns the score from the second column of the Benchmarks.csv row next to the assembly
        /// whose first column matches the cleaned CPU name. It returns 2900 when the file is
        /// missing, no row matches, or anything throws.
        /// </summary>
        public int SetPowerIndex(string cputype)
        {
            int cpuBenchmark = StandardCPUBenchmark;
            
            try
            {
                // Remove possibly disturbing strings from the cpu type.
                string newcpu = cputype.Replace("(R)", string.Empty);
                // The order matters: "Intel(R) Core(TM) i5" becomes "Intel Core(TM) i5", then
                // "Intel Core() i5", then "Intel Core i5". Any other "TM" in the name is removed
                // too.
                newcpu = newcpu.Replace("TM", string.Empty);
                newcpu = newcpu.Replace("()", string.Empty);

                // read all the possible benchmark values from a CSV
                string benchmarkPath = Path.Combine(Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath),
                                                    "Benchmarks.csv");
                if (File.Exists(benchmarkPath))
                {
                    List<string> list = new List<string>();
	                using (StreamReader reader = new StreamReader(benchmarkPath))
                    {
                        string line;
                        while ((line = reader.ReadLine()) != null)
                        {
                            list.Add(line);
                        }
                        reader.Close();
                    }

                    // The match is exact and case-sensitive on the text before the first ';'. A
                    // matching row with no ';' or a non-numeric score throws, and the catch
                    // returns the default.
                    int ix = list.FindIndex(entry => entry.Split(new Char[] { ';' })[0] == newcpu);
                    if (ix > -1)
                    {
                        string result = list[ix];
                        String[] data = result.Split(new Char[] { ';' });
                        // A score above 32767 does not fit Convert.ToInt16; it throws and falls
                        // back to 2900.
                        cpuBenchmark = Convert.ToInt16(data[1]);
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLogger.ErrorLogger errorLogger = new ErrorLogger.ErrorLogger();
                errorLogger.WriteToErrorLog(ex.Message, ex.StackTrace, "CPUCharacterization.SetPowerIndex");
                cpuBenchmark = StandardCPUBenchmark;
            }

            return cpuBenchmark;
        }
    }
}
