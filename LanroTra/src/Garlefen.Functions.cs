/*
 * Computes the trial status from an install date kept in the registry as a short-date string.
 * SetInstallDate writes today's date in that same format, and parsing relies on the current
 * culture reading it back.
 */
using System;
using System.Net.NetworkInformation;
using Microsoft.Win32;
using System.ComponentModel;

namespace LanroTra
{
    [Description("Checking class")]
    public class GarlefenFunctions
    {
        /// <summary>
        /// Holds the days elapsed since the stored install date, as set by GetHashPowerForEXX.
        /// </summary>
        public int TrialDaysLeft;
        public string GetHashPowerForEXX()
        {
            //Check if pc is allowed to use software
            GarlefenRegistry GarlefenReg1 = new GarlefenRegistry();
            //Get install date

            string ApplicationInstallDateString = ESSaverProcess.RegistryReader.GetStringRegistryValue("rewddfkelerrrrrr","Language","LEEG");
            // When no date is stored, the sentinel default comes back and today is used instead,
            // giving 0 elapsed days.
            if (ApplicationInstallDateString == "LEEG")
            {
                ApplicationInstallDateString = DateTime.Now.ToString("d");
            }
            DateTime ApplicationInstallDate = Convert.ToDateTime(ApplicationInstallDateString);
            //Check if trial has ended
            TimeSpan ApplicationCountDays = DateTime.Now - ApplicationInstallDate;
            // Convert.ToInt16 rounds the fractional day count, so 2.6 days counts as 3. An elapsed
            // count of 12 yields "Still: 18 days.", and 31 yields expired.
            TrialDaysLeft = Convert.ToInt16(ApplicationCountDays.TotalDays);

            if (TrialDaysLeft > 30)
            {
                return "Trial period expired";
            }
            else
            {
                return "Trial period. Still: " + (30 - TrialDaysLeft).ToString() + " days.";
            }
        }

        public bool SetInstallDate()
        {
            ESSaverProcess.RegistryReader.SetStringRegistryValue("rewddfkelerrrrrr", "Language", DateTime.Now.ToString("d"));

            return true;
        }

    }
}
