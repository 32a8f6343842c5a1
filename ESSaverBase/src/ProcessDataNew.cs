/*
 * Plain data holder for one process's figures, kept in public fields with no behaviour; each
 * number stays zero until a caller sets it.
 */
using System;

namespace ESSaverBase
{
    /// <summary>
    /// The structure that gets and stores all process data
    /// </summary>
    public class ProcessDataNew
    {        
        /// <summary>
        /// Starts as an empty string rather than null, so it can be compared or printed before it
        /// is set.
        /// </summary>
        public string ProcessName = string.Empty;
        public double CPUCurrent;
        public double CarbonCurrent;
        public double CarbonTotal;
        public double EuroCurrent;
        public double EuroTotal;
        public double KWHTotal;
        public double KwhCurrent;
        public double Memory;
        public double PageFileBytes;
        public double PercentProcessorTime;
        public DateTime StartDate;
    }
}
