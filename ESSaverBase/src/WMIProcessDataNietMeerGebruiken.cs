/*
 * Holds per-process measurement values as public fields with no behaviour; the constructor only
 * stamps StartDate with the local time of creation.
 */
using System;

namespace ESSaverBase {
    public class WMIProcessDataNietMeerGebruiken {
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

        public string ProcessName = String.Empty;

        public DateTime StartDate;
        public double Watt;

        public WMIProcessDataNietMeerGebruiken() {
            StartDate = DateTime.Now;
        }
    }
}
