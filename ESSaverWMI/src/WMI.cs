/*
 * Estimates the Wi-Fi adapter's energy use through one shared, lazily created instance.
 * GetWIFISignalStrength queries WMI for NDIS 802.11 signal strength and stores the result in
 * WifiActive. UpdateFigures then adds one interval's kWh to either the usage or the saved total,
 * depending on that flag. Callers must set RefreshInterval, which is treated as milliseconds,
 * before calling UpdateFigures.
 */
using System;
using System.Management;
using ErrorLogger;

namespace ESSaverWMI
{
    public class WMI
    {
        public const double WifiWattUsage = 1.87;
        
        private static WMI _instance = null;

        public double TotalkWhUsageWifi;
        public double TotalkWhSavedWifi;

        public double CurrentWifiWattUsage;

        public int RefreshInterval;

        public bool WifiActive;

        /// <summary>
        /// The instance is created on first access, and the same instance is returned afterwards.
        /// </summary>
        public static WMI Instance // simple singleton
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new WMI();
                }
                return _instance;
            }
        }

        private WMI()
        {
            TotalkWhUsageWifi = 0;
            TotalkWhSavedWifi = 0;

            WifiActive = false;
        }

        public void UpdateFigures()
        {
            double thousand = 1000;
            double secondsPerHour = 3600;

            // Converts milliseconds to hours, so 5000 gives 5000/1000/3600 ≈ 0.001389 h.
            double hours = this.RefreshInterval / thousand / secondsPerHour;

            // Watts become kW (1.87 → 0.00187), then 0.00187 × 0.001389 ≈ 0.0000026 kWh per
            // interval.
            double wifikWh = (WifiWattUsage / thousand) * hours;

            if (this.WifiActive)
            {
                this.TotalkWhUsageWifi += wifikWh;

                this.CurrentWifiWattUsage = WifiWattUsage;

                return;
            }

            // When inactive, the same amount counts as saved and current use reads zero.
            this.CurrentWifiWattUsage = 0;
            this.TotalkWhSavedWifi += wifikWh;
        }

        public bool GetWIFISignalStrength() // check wifi state via ndis, I wanted to use more formal API but this works...
        {
            try
            {
                ObjectQuery Query = new ObjectQuery("SELECT * FROM MSNdis_80211_ReceivedSignalStrength Where active = true");
                ManagementScope Scope = new ManagementScope("root\\wmi");
                ManagementObjectSearcher Searcher = new ManagementObjectSearcher(Scope, Query);

                bool sigStrength = false;

                foreach (ManagementObject networkDriver in Searcher.Get())
                {
                    if ((bool)networkDriver["Active"])
                    {
                        // Signal counts as present when the value's string is non-empty, and the
                        // last active adapter decides.
                        sigStrength = networkDriver["Ndis80211ReceivedSignalStrength"].ToString().Length > 0;
                    }
                }

                this.WifiActive = sigStrength;

                return sigStrength;

            }
            catch (Exception ex)
            {
                // On any failure, this returns false but leaves WifiActive unchanged.
                ErrorLogger.ErrorLogger logger = new ErrorLogger.ErrorLogger();
                logger.WriteToErrorLog(ex.Message, ex.StackTrace, "");
                return false;
            }
        }

      
    }
}
