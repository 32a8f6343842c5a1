/*
 * Maps a device description to a fixed power-usage figure, comparing case-insensitively after
 * trimming surrounding whitespace. Branches are tried top to bottom and the first match wins; an
 * unrecognised description yields 1.0, and an exception is logged and yields 0.0.
 */
using System;
using ErrorLogger;

namespace ESSaverInfo
{
    public class DevicePowerUsages
    {

        public double FindPowerUsage(string deviceDescription)
        {
            // Stays 0.0 only when an exception occurs before any branch assigns, such as a null
            // description failing at Trim.
            double devicePowerUsage = 0.0;
            try
            {

                // The first two checks and the Storage check match anywhere in the text, while the
                // rest need the whole text to be equal. For example, " HID-compliant Mouse " gives
                // 2.01, and "USB Mass Storage Device" falls through to the Storage check and gives
                // 5.3.
                if (deviceDescription.Trim().ToLower().IndexOf("HID Keyboard Device".ToLower()) > -1)
                    devicePowerUsage = 1.75;
                else if (deviceDescription.Trim().ToLower().IndexOf("HID-compliant consumer control device".ToLower()) > -1)
                    devicePowerUsage = 0.66;
                else if (deviceDescription.Trim().ToLower() == "HID-compliant device".ToLower())
                    devicePowerUsage = 1.34;
                else if (deviceDescription.Trim().ToLower() == "HID-compliant mouse".ToLower())
                    devicePowerUsage = 2.01;
                else if (deviceDescription.Trim().ToLower() == "Microsoft PS/2 mouse".ToLower())
                    devicePowerUsage = 3.0;
                else if (deviceDescription.Trim().ToLower() == "Standard PS/2 keyboard".ToLower())
                    devicePowerUsage = 0.66;
                else if (deviceDescription.Trim().ToLower() == "Terminal server keyboard driver".ToLower())
                    devicePowerUsage = 0.012;
                else if (deviceDescription.Trim().ToLower() == "Terminal server mouse driver".ToLower())
                    devicePowerUsage = 0.012;
                else if (deviceDescription.Trim().ToLower().IndexOf("Storage".ToLower()) > -1)
                    devicePowerUsage = 5.3;// 5.3W = 0.0053kw
                else
                    devicePowerUsage = 1.0;
            }
            catch (Exception exp)
            {
                ErrorLogger.ErrorLogger objErrorLogger = new ErrorLogger.ErrorLogger();
                objErrorLogger.WriteToErrorLog(exp.Message, exp.StackTrace, exp.InnerException + "DevicePowerUsages.FindPowerUsage");
            }
            return devicePowerUsage;
        }
    }
}
