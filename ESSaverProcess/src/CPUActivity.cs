using System;
using System.Diagnostics;

namespace ESSaverProcess
{
    /// <summary>
    /// The machine's current process wattage from the total CPU load.
    /// </summary>
    public sealed class CPUActivity
    {
        private static CPUActivity _instance;

        /// <summary>
        /// Kept between calls, because the first reading of a new counter is 0.
        /// </summary>
        private readonly PerformanceCounter cpuCounter = new PerformanceCounter("Processor", "% Processor Time", "_Total");

        private CPUActivity()
        {
        }

        public static CPUActivity Instance
        {
            get { return _instance ?? (_instance = new CPUActivity()); }
        }

        public double CalculateWatt()
        {
            try
            {
                return EnergyCharacterization.Instance.FindWattUsage(cpuCounter.NextValue(), 0, 0, 0, 0).TotalWatt;
            }
            catch (Exception ex)
            {
                ErrorLogger.ErrorLogger logger = new ErrorLogger.ErrorLogger();
                logger.WriteToErrorLog(ex.Message, ex.StackTrace, "CPUActivity.CalculateWatt");
                return 0;
            }
        }
    }
}
