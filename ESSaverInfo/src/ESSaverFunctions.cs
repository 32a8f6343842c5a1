using System;
using System.Globalization;
using ESSaverBase;

namespace ESSaverInfo
{
    /// <summary>
    /// An amount of energy with its carbon and cost.
    /// </summary>
    public struct KWHCarbonEuro
    {
        public double KWH;
        public double Carbon;
        public double Euro;
    }

    /// <summary>
    /// Converts watts and time to kWh, and kWh to carbon and euro, with the CarbonPerKwh and
    /// EuroPerKwh settings, by the same formulas as Usages.CalculateUsages.
    /// </summary>
    public sealed class ESSaverFunctions
    {
        private static ESSaverFunctions _instance;

        private ESSaverFunctions()
        {
        }

        public static ESSaverFunctions Instance
        {
            get { return _instance ?? (_instance = new ESSaverFunctions()); }
        }

        /// <summary>
        /// Gives the carbon and cost of an amount of kWh.
        /// </summary>
        public KWHCarbonEuro ConvertUsages(double kwh)
        {
            KWHCarbonEuro result;
            result.KWH = kwh;
            result.Carbon = 0;
            result.Euro = 0;
            try
            {
                ESSaverSingleton settings = ESSaverSingleton.Instance;
                result.Carbon = kwh * (settings.CarbonPerKwh * 0.001);
                result.Euro = kwh * settings.EuroPerKwh;
            }
            catch (Exception ex)
            {
                ErrorLogger.ErrorLogger logger = new ErrorLogger.ErrorLogger();
                logger.WriteToErrorLog(ex.Message, ex.StackTrace, "ESSaverFunctions.ConvertUsages");
            }
            return result;
        }

        /// <summary>
        /// The energy of a number of seconds at a wattage, with its carbon and cost.
        /// </summary>
        public KWHCarbonEuro CalculateSavings(double numberOfSeconds, double watts)
        {
            return ConvertUsages((watts / 1000.0) * (numberOfSeconds / 3600.0));
        }

        /// <summary>
        /// The energy of an interval in milliseconds at a wattage, with its carbon and cost.
        /// </summary>
        public KWHCarbonEuro CalculateAndConvertUsages(double intervalMilliseconds, double watts)
        {
            return CalculateSavings(intervalMilliseconds / 1000.0, watts);
        }
    }
}
