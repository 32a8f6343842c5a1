/*
 * Loads the program's settings from the registry into one shared, lazily created object, and
 * writes some of them back. The first read of Instance runs the constructor, which calls
 * ReloadIniValues. Every value goes through IniReadValue or IniWriteValue, which pick the desktop
 * or the service registry path depending on whether the process is interactive. Numeric settings
 * are read as strings and converted, and an empty numeric value becomes "0" before conversion. The
 * class also holds helpers for the date-string format, save scores, password hashing, directory
 * write checks and plain-text logs.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Text.RegularExpressions;
using System.Security.Principal;
using System.Security.AccessControl;
using System.Data;
using System.Reflection;
using System.Data.SqlClient;
using System.Data.SQLite;
using ESSaverInfo;
using System.Diagnostics;
using System.Management;
using System.Xml.Serialization;
using System.Security.Cryptography;
using ErrorLogger;
using ESSaverProcess;

namespace ESSaverBase
{
    [System.ComponentModel.Description("This class is the central place in the application where settings are kept")]

    public sealed class ESSaverSingleton
    {
        /// <summary>
        /// Numbered like the chassis types that WMI's Win32_SystemEnclosure reports, but
        /// ReloadIniValues only ever assigns Laptop or Desktop.
        /// </summary>
        public enum ChassisTypes
        {
            Other = 1,
            Unknown = 2,
            Desktop = 3,
            LowProfileDesktop = 4,
            PizzaBox = 5,
            MiniTower = 6,
            Tower = 7,
            Portable = 8,
            Laptop = 9,
            Notebook = 10,
            Handheld = 11,
            DockingStation = 12,
            AllInOne = 13,
            SubNotebook = 14,
            SpaceSaving = 15,
            LunchBox = 16,
            MainSystemChassis = 17,
            ExpansionChassis = 18,
            SubChassis = 19,
            BusExpansionChassis = 20,
            PeripheralChassis = 21,
            StorageChassis = 22,
            RackMountChassis = 23,
            SealedCasePC = 24
        }

        public const string LaptopMobile = "Laptop / Mobile";

        /// <summary>
        /// Also the default for ComputerTypeDescription when the registry has no value.
        /// </summary>
        public const string Desktop = "Desktop";

        /// <summary>
        /// Chosen in ReloadIniValues by matching the stored SCHEME/WindowsL string exactly against
        /// these member names; any other text falls back to LockSystem.
        /// </summary>
        public enum WindowsL { LockSystem = 1, LockAndHibernateSystem = 2, LockAndSwitchOffMonitor = 3, LockAndSwitchOffMonitorAndHD = 4, AlwaysDisableMonitor = 5, TurnOnMonitorWhenLockScreen = 6 }

        public const string REGVALUE_KWH = "KWHTOTAL";
        public const string REGVALUE_CARBON = "CARBONTOTAL";
        public const string REGVALUE_EURO = "EUROTOTAL";
        public const string REGSECTION_TOTALS = "Totals";

        public const string TRIAL = "trial";

        public const string ResellerLinkESSaver = "https://secure.avangate.com/order/checkout.php?PRODS=4570755&QTY=1&CART=1";
        
        public const string ResellerLinkQuicksleep = "https://secure.avangate.com/order/checkout.php?PRODS=4594825&QTY=1&CART=1";
        
        /// <summary>
        /// Holds the single object that Instance creates on its first access.
        /// </summary>
        private static ESSaverSingleton _instance;


        public bool DisableAudioExtern;
        public bool DisableAudioIntern;
        public bool DisableBluetooth;
        public bool DisableRouter;

        public bool DisableWebcam;
        public bool DisableWifi;
        public string SuspendState;
        public WindowsL WindowsKeyL;

        /// <summary>
        /// Private, so the only way to get an object is Instance; all values are loaded here,
        /// before any caller sees them.
        /// </summary>
        private ESSaverSingleton()
        {
            ReloadIniValues();
        }

        public string Modus { get; set; }

        public bool AutoStart { get; set; }

        public bool ShowUSBMessages { get; set; }

        public bool CheckUpdates { get; set; }

        public double EuroPerKwh { get; set; }

        public double CarbonPerKwh { get; set; }


        public double SaveValuesAmount { get; set; }

        public double SavingsPotential { get; set; }

        public UpdateOfDataSchema UpdateOfData { get; set; }

        public int RefreshHardware { get; set; }

        public int RefreshProcesses { get; set; }

        public int RefreshEnergyScheme { get; set; }

        public int RefreshUserProces { get; set; }

        public string UserName { get; set; }

        public string AuthorizationLevel { get; set; }

        public string Organisation { get; set; }

        public string ESSaverSerialNumber { get; set; }

        public string ProcessUsagesXMLFile { get; set; }
        public string UsagesXMLFile { get; set; }
        public string USBXMLFile { get; set; }
        public string DatabaseLocation { get; set; }
        public string OccurranceXMLFile { get; set; }
        public string CharacterisationsFile { get; set; }

        public string ControlCenterApplication { get; set; }
        public string ESSaverApplication { get; set; }

        public bool TestMode { get; set; }
        public string Upload { get; set; }

        public string Key { get; set; }
        public int PowerPCMonitor { get; set; }
        public int PowerHD { get; set; }
        public int PowerMemory { get; set; }
        public int PowerPC { get; set; }
        public string CPUType { get; set; }
        public int CPUBenchMark { get; set; }
        public string MemoryType { get; set; }
        public string MonitorType { get; set; }
        public string VideoType { get; set; }
        public string ComputerTypeDescription { get; set; }
        public ChassisTypes Chassistype { get; set; }
        public int PowerDownDisplayTime { get; set; }
        public int DimDisplayTime { get; set; }
        public int PowerDownHDTime { get; set; }
        public int PowerDownUSBTime { get; set; }
        public int PowerDownComputerTime { get; set; }
        public int Threshold { get; set; }
        public double BrightnessBattery { get; set; }
        public int MinSaveValue { get; set; }
        public int MaxSaveValue { get; set; }

        /// <summary>
        /// Creates the object on first use, which reads every setting from the registry, and
        /// returns that same object on every later call.
        /// </summary>
        public static ESSaverSingleton Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new ESSaverSingleton();
                }
                return _instance;
            }
        }

        public string GetESSaverDirectory()
        {
            string path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetName().CodeBase);
            path = path.Substring(6);
            return path;
        }

        public string GetCommonUserDataPath()
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
        }

        /// <summary>
        /// One try block covers every read, so the first failing conversion stops the method: the
        /// properties after it keep their earlier values, or their type defaults on the first load,
        /// and the exception is only logged.
        /// </summary>
        public void ReloadIniValues()
        {
            try
            {
                // An unset numeric value comes back as "0" from IniReadValue, so only a stored "1"
                // (or the default "1") switches this on.
                string autostart = IniReadValue("CONFIGURATION", "Autostart", "1", true).Trim();
                if (autostart == "1")
                {
                    AutoStart = true;
                }
                else
                {
                    AutoStart = false;
                }
                
                string checkupdates = IniReadValue("CONFIGURATION", "CheckUpdates", "1", true).Trim();
                if (checkupdates == "1")
                {
                    CheckUpdates = true;
                }
                else
                {
                    CheckUpdates = false;
                }

                string showusbmessages = IniReadValue("CONFIGURATION", "ShowUSBMessages", "1", true).Trim();
                if (showusbmessages == "1")
                {
                    ShowUSBMessages = true;
                }
                else
                {
                    ShowUSBMessages = false;
                }

                // Convert.ToInt32 throws on text that is not a whole number; that exception jumps
                // to the catch and skips all later settings.
                PowerPCMonitor = Convert.ToInt32(IniReadValue("CHARACTERIZATION", "POWERPCMONITOR", "60", true).Trim());
                PowerHD = Convert.ToInt32(IniReadValue("CHARACTERIZATION", "POWERHD", "10", true).Trim());
                PowerPC = Convert.ToInt32(IniReadValue("CHARACTERIZATION", "POWERPC", "100", true).Trim());
                PowerMemory = Convert.ToInt32(IniReadValue("CHARACTERIZATION", "POWERMEMORY", "20", true).Trim());
                CPUType = (IniReadValue("CHARACTERIZATION", "CPUTYPE", "Generic Intel", false).Trim());
                // Read without Trim and converted to a 16-bit integer, so padding or a value
                // outside -32768..32767 throws.
                CPUBenchMark = Convert.ToInt16(IniReadValue("CHARACTERIZATION", "CPUBENCHMARK", "10", true));

                MemoryType = IniReadValue("CHARACTERIZATION", "MEMORYTYPE", "Generic Intel", false).Trim();
                MonitorType = IniReadValue("CHARACTERIZATION", "MONITORTYPE", string.Empty, false).Trim();
                VideoType = IniReadValue("CHARACTERIZATION", "VIDEOTYPE", "Generic Intel", false).Trim();

                // Matched case-sensitively; "EVERYXDAYS" and "NEVER" are recognised, and any other
                // text, including the default, gives Daily.
                var updateofdata = IniReadValue("CONFIGURATION", "UPDATEOFDATA", "DAILY", false);

                if (updateofdata == "EVERYXDAYS")
                {
                    UpdateOfData = UpdateOfDataSchema.EveryXDays;
                }
                else if (updateofdata == "NEVER")
                {
                    UpdateOfData = UpdateOfDataSchema.Never;
                }
                else
                {
                    UpdateOfData = UpdateOfDataSchema.Daily;
                }

                // Compared without trimming: a stored "1", or the default "1" when unset, gives
                // Laptop; anything else, including " 1", gives Desktop.
                if (IniReadValue("CHARACTERIZATION", "CHASSISTYPE", "1", true) == "1")
                {
                    Chassistype = ChassisTypes.Laptop;
                }
                else
                {
                    Chassistype = ChassisTypes.Desktop;
                }

                ComputerTypeDescription = IniReadValue("CHARACTERIZATION", "COMPUTERTYPEDESCRIPTION", Desktop, false);

                // The default is "1", so TestMode is on unless the registry holds another value.
                if (IniReadValue("CONFIGURATION", "TestMode", "1", true) == "1")
                {
                    TestMode = true;
                }
                else
                {
                    TestMode = false;
                }

                CarbonPerKwh = Convert.ToDouble(IniReadValue("CARBONCONVERSION", "CarbonPerKWH", "400", true).Trim());
                EuroPerKwh = Convert.ToDouble(IniReadValue("CARBONCONVERSION", "EuroPerKWH", "25", true).Trim());

                Modus = IniReadValue("MODUS", "Modus", "Standard", false).Trim();
                SaveValuesAmount = Convert.ToDouble(IniReadValue("SAVEVALUES", "Amount", "0", true).Trim());

                RefreshHardware = Convert.ToInt32(IniReadValue("CONFIGURATION", "RefreshHardware", "60000", true).Trim());
                RefreshProcesses = Convert.ToInt32(IniReadValue("CONFIGURATION", "RefreshProcesses", "60000", true).Trim());
                RefreshEnergyScheme = Convert.ToInt32(IniReadValue("CONFIGURATION", "RefreshEnergyScheme", "60000", true).Trim());
                RefreshUserProces = Convert.ToInt32(IniReadValue("CONFIGURATION", "RefreshUserProces", "60000", true).Trim());

                UserName = IniReadValue("CONFIGURATION", "UserName", "Unknown", false).Trim();
                AuthorizationLevel = IniReadValue("CONFIGURATION", "AuthorizationLevel", "USER", false).Trim();
                Organisation = IniReadValue("CONFIGURATION", "Organisation", "StandAlone", false).Trim();
                ESSaverSerialNumber = IniReadValue("CONFIGURATION", "ESSaverSerialNumber", string.Empty, false).Trim();
                Key = IniReadValue("CONFIGURATION", "Key", string.Empty, false).Trim();

                PowerDownDisplayTime = Convert.ToInt32(IniReadValue("SCHEME", "PowerDownDisplayTime", "2000", true).Trim());
                DimDisplayTime = Convert.ToInt32(IniReadValue("SCHEME", "DimDisplayTime", "2000", true).Trim());
                PowerDownHDTime = Convert.ToInt32(IniReadValue("SCHEME", "PowerDownHDTime", "2000", true).Trim());
                PowerDownUSBTime = Convert.ToInt32(IniReadValue("SCHEME", "PowerDownUSBTime", "2000", true).Trim());
                // Its isNumeric flag is false, so an empty stored value is not replaced by "0" and
                // Convert.ToInt32 throws on it.
                PowerDownComputerTime = Convert.ToInt32(IniReadValue("SCHEME", "PowerDownComputerTime", "0", false).Trim());

                Upload = IniReadValue("SCHEME", "Upload", "Daily", false);
                DisableAudioIntern = IniReadValue("SCHEME", "DisableAudioIntern", "0", true) == "1";
                DisableAudioExtern = IniReadValue("SCHEME", "DisableAudioExtern", "0", true) == "1";
                DisableBluetooth = IniReadValue("SCHEME", "DisableBluetooth", "0", true) == "1";
                DisableRouter = IniReadValue("SCHEME", "DisableRouter", "0", true) == "1";
                DisableWebcam = IniReadValue("SCHEME", "DisableWebCam", "0", true) == "1";
                DisableWifi = IniReadValue("SCHEME", "DisableWifi", "0", true) == "1";
                SuspendState = IniReadValue("SCHEME", "SuspendState", "Suspend", false);

                // Parsed by the if-chain below; see the WindowsL enum for the fallback rule.
                var windowsl = IniReadValue("SCHEME", "WindowsL", "LockSystem", false);
                if (windowsl == "LockAndHibernateSystem")
                {
                    WindowsKeyL = WindowsL.LockAndHibernateSystem;
                }
                else if(windowsl =="LockAndSwitchOffMonitor")
                {
                    WindowsKeyL = WindowsL.LockAndSwitchOffMonitor;
                }
                else if(windowsl =="LockAndSwitchOffMonitorAndHD")
                {
                    WindowsKeyL = WindowsL.LockAndSwitchOffMonitorAndHD;
                }
                else if(windowsl =="AlwaysDisableMonitor")
                {
                    WindowsKeyL = WindowsL.AlwaysDisableMonitor;
                }
                else if(windowsl =="TurnOnMonitorWhenLockScreen")
                {
                    WindowsKeyL = WindowsL.TurnOnMonitorWhenLockScreen;
                }
                else
                {
                    WindowsKeyL = WindowsL.LockSystem;
                }

                Threshold = Convert.ToInt32(IniReadValue("POWERSAVERSETTINGS", "THRESHOLD", "30", true).Trim());

                // Converted to a 16-bit integer before being stored in the int property, so values
                // beyond the short range throw.
                MinSaveValue = Convert.ToInt16(IniReadValue("POWERSAVERSETTINGS", "MinSaveValue", "0", true).Trim());

                MaxSaveValue = Convert.ToInt16(IniReadValue("POWERSAVERSETTINGS", "MaxSaveValue", "100", true).Trim());
                
                // Parsed as a 16-bit integer, so a fractional value such as "50.5" throws even
                // though the property is a double.
                BrightnessBattery = Convert.ToInt16(IniReadValue("POWERSAVERSETTINGS", "BRIGHTNESSBATTERY", "100", true).Trim());

                ProcessUsagesXMLFile = IniReadValue("FILELOCATIONS", "ProcessUsagesXMLFile", string.Empty, false); 
                UsagesXMLFile = IniReadValue("FILELOCATIONS", "UsagesXMLFile", string.Empty, false);
                USBXMLFile = IniReadValue("FILELOCATIONS", "USBXMLFile", string.Empty, false);
                OccurranceXMLFile = IniReadValue("FILELOCATIONS", "OccuranceXMLFile", string.Empty, false);
                ControlCenterApplication = IniReadValue("FILELOCATIONS", "ControlCenterApplication", string.Empty, false);
                ESSaverApplication = IniReadValue("FILELOCATIONS", "ESSaverApplication", string.Empty, false);
                CharacterisationsFile = IniReadValue("FILELOCATIONS", "CharacterisationsFile", string.Empty, false);

                // Always built from the current user's roaming AppData folder; this read never
                // uses the registry value, so a DatabaseLocation written by SetIniValues does not
                // change it.
                DatabaseLocation =
                    Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\ESSaver\\essaver.sqlite";

                // A fixed number, not read from the registry.
                SavingsPotential = 750.23;
            }
            catch (Exception ex)
            {
                ErrorLogger.ErrorLogger logger = new ErrorLogger.ErrorLogger();
                logger.WriteToErrorLog(ex.Message, ex.StackTrace, "Constructor EssaverSingleton");
            }
        }

        /// <summary>
        /// Returns true when the text contains no character outside 0-9; an empty string therefore
        /// passes, and "12a" fails because 'a' matches [^0-9].
        /// </summary>
        public bool IsTextValidated(String strTextEntry)
        {
            Regex objNotWholePattern = new Regex("[^0-9]");
            return !objNotWholePattern.IsMatch(strTextEntry);
        }

        /// <summary>
        /// Writes back only the properties listed here; every other setting keeps whatever the
        /// registry already holds. Numbers are written with ToString in the current culture, so a
        /// later ReloadIniValues must run under a culture that parses them the same way.
        /// </summary>
        public void SetIniValues()
        {
            IniWriteValue("MODUS", "Modus", Modus);
            IniWriteValue("SAVEVALUES", "Amount", SaveValuesAmount.ToString());
            IniWriteValue("CHARACTERIZATION", "CPUTYPE", CPUType);
            IniWriteValue("CHARACTERIZATION", "MEMORYTYPE", MemoryType);
            IniWriteValue("CHARACTERIZATION", "VIDEOTYPE", VideoType);
            IniWriteValue("CHARACTERIZATION", "CPUBENCHMARK", CPUBenchMark.ToString());
            IniWriteValue("CONFIGURATION", "UserName", UserName);
            IniWriteValue("CONFIGURATION", "AuthorizationLevel", AuthorizationLevel);
            IniWriteValue("CONFIGURATION", "Organisation", Organisation);
            IniWriteValue("CONFIGURATION", "ESSaverSerialNumber", ESSaverSerialNumber);
            IniWriteValue("FILELOCATIONS", "ControlCenterApplication", ControlCenterApplication);
            IniWriteValue("FILELOCATIONS", "ESSaverApplication", ESSaverApplication);

            IniWriteValue("FILELOCATIONS", "DatabaseLocation", DatabaseLocation);
            IniWriteValue("POWERSAVERSETTINGS", "MinSaveValue", MinSaveValue.ToString());
            IniWriteValue("POWERSAVERSETTINGS", "MaxSaveValue", MaxSaveValue.ToString());
            IniWriteValue("POWERSAVERSETTINGS", "THRESHOLD", Threshold.ToString());
            IniWriteValue("POWERSAVERSETTINGS", "BRIGHTNESSBATTERY", BrightnessBattery.ToString());
        }

        /// <summary>
        /// Returns true as soon as any Allow rule on the directory, explicit or inherited, grants
        /// WriteData, whichever account that rule names; Deny rules are not examined. Any
        /// exception, including a missing directory, gives false.
        /// </summary>
        public bool HaveWritePermissions(string directory)
        {
            bool output = false;
            try
            {
                AuthorizationRuleCollection acl = Directory.GetAccessControl(directory).GetAccessRules(true, true, typeof(NTAccount));
                foreach (FileSystemAccessRule rule in acl)
                {
                    if (rule.AccessControlType == AccessControlType.Allow && (rule.FileSystemRights & FileSystemRights.WriteData) == FileSystemRights.WriteData)
                    {
                        output = true;
                        break;
                    }
                }
            }
            catch (UnauthorizedAccessException)
            {
                output = false;
            }
            catch (Exception)
            {
                output = false;
            }
            return output;
        }

        /// <summary>
        /// The score is (savetime / idletime) × savesetting × π/2, and monitortime does not enter
        /// it. Example: savetime 30, idletime 60, savesetting 2 gives 0.5 × 2 × 1.5708 ≈ 1.5708. A
        /// zero idletime gives -1 and an error-log entry.
        /// </summary>
        public double CalculateSaveScore(double monitortime, double idletime, double savetime, double savesetting)
        {
            double savescore = 0;

            try
            {
                // A division of doubles by zero gives no exception, so it is raised here.
                if (idletime == 0) throw new DivideByZeroException();
                savescore = (savetime / idletime) * (savesetting) * (Math.PI / 2);
            }
            catch (Exception ex)
            {
                savescore = -1;
                ErrorLogger.ErrorLogger logger = new ErrorLogger.ErrorLogger();
                logger.WriteToErrorLog(ex.Message, ex.StackTrace, "Calculate savescore");
            }
            return savescore;
        }

        /// <summary>
        /// FileMode.Append creates the file if it is absent and positions at its end; each call
        /// adds one line ending in CRLF. Exceptions are not caught here and reach the caller.
        /// </summary>
        public void WriteToLog(string fileName, string row)
        {
            FileStream fs = new FileStream(fileName, FileMode.Append, FileAccess.Write);
            StreamWriter file = new StreamWriter(fs);
            file.Write(row + "\r\n");
            file.Close();
            fs.Close();

        }

        /// <summary>
        /// Returns the MD5 digest of the UTF-8 bytes as 32 lowercase hex characters, two per byte;
        /// on any exception it logs and returns an empty string.
        /// </summary>
        public string BuildPassword(string password)
        {
            try
            {
                MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
                byte[] originalBytes = Encoding.UTF8.GetBytes(password);
                originalBytes = md5.ComputeHash(originalBytes);
                StringBuilder sb = new StringBuilder();
                foreach (byte b in originalBytes)
                {
                    sb.Append(b.ToString("x2").ToLower());
                }
                password = sb.ToString();
                return password;
            }
            catch (Exception ex)
            {
                ErrorLogger.ErrorLogger logger = new ErrorLogger.ErrorLogger();
                logger.WriteToErrorLog(ex.Message, ex.StackTrace, "Build Password");
                return string.Empty;
            }
        }



        /// <summary>
        /// Builds year + month + day + hour + minute + second, with each part after the year
        /// zero-padded to two digits by SetLength, for example month 3 as "03". With nullifyTime
        /// the time part is "000000". The year is not padded, so only four-digit years give the 14
        /// characters that GetESSaverDateTime reads back. On failure it returns a fixed fallback
        /// string.
        /// </summary>
        public string FormatESSaverDatetime(DateTime dateTime, bool nullifyTime)
        {
            try
            {
                string esSaverDateString;
                if (nullifyTime)
                {
                    esSaverDateString = dateTime.Year.ToString() + SetLength(dateTime.Month.ToString(), 2) +
                                        SetLength(dateTime.Day.ToString(), 2) + "000000";
                }
                else
                {
                    esSaverDateString = dateTime.Year + SetLength(dateTime.Month.ToString(), 2) +
                                        SetLength(dateTime.Day.ToString(), 2) +
                                        SetLength(dateTime.Hour.ToString(), 2) +
                                        SetLength(dateTime.Minute.ToString(), 2) +
                                        SetLength(dateTime.Second.ToString(), 2);
                }
                return esSaverDateString;
            }
            catch (Exception ex)
            {
                ErrorLogger.ErrorLogger logger = new ErrorLogger.ErrorLogger();
                logger.WriteToErrorLog(ex.Message, ex.StackTrace, "Format ESSaverDateTime");
                return "20000101000000";
            }
        }

        /// <summary>
        /// PadLeft adds spaces and Replace turns every space into '0': ("7", 2) gives "07", and
        /// input at or over the length is returned unchanged. A null input throws inside the try,
        /// is logged, and gives an empty string.
        /// </summary>
        public string SetLength(string inputString, int numberOfPositions)
        {
            string outputString = string.Empty;
            try
            {
                if(inputString.Length < numberOfPositions)
                {
                    outputString = inputString.PadLeft(numberOfPositions);
                    outputString = outputString.Replace(' ', '0');
                }
                else
                {
                    outputString = inputString;
                }
                
            }
            catch (Exception ex)
            {
                ErrorLogger.ErrorLogger logger = new ErrorLogger.ErrorLogger();
                logger.WriteToErrorLog(ex.Message, ex.StackTrace, "SetLength");
                return string.Empty;
            }
            return outputString;
        }

        /// <summary>
        /// Reads fixed positions: year 0-3, month 4-5, day 6-7, and with nullifyTime false also
        /// hour 8-9, minute 10-11 and second 12-13. A short or non-numeric string, or an invalid
        /// date, is logged and returns the current time instead of throwing.
        /// </summary>
        public DateTime GetESSaverDateTime(string datestring, bool nullifyTime)
        {
            try
            {
                if (nullifyTime)
                {
                    return new DateTime(Convert.ToInt16(datestring.Substring(0, 4)), Convert.ToInt16(datestring.Substring(4, 2)), Convert.ToInt16(datestring.Substring(6, 2)));
                }
                else
                {
                    return new DateTime(Convert.ToInt16(datestring.Substring(0, 4)), Convert.ToInt16(datestring.Substring(4, 2)), Convert.ToInt16(datestring.Substring(6, 2)), Convert.ToInt16(datestring.Substring(8, 2)), Convert.ToInt16(datestring.Substring(10, 2)), Convert.ToInt16(datestring.Substring(12, 2)));
                }
            }
            catch (Exception ex)
            {
                ErrorLogger.ErrorLogger logger = new ErrorLogger.ErrorLogger();
                logger.WriteToErrorLog(ex.Message, ex.StackTrace, "GetESSaverDateTime");
                return DateTime.Now;
            }
        }

        /// <summary>
        /// Interactive processes and services write through different RegistryReader methods; the
        /// same split is used by every read and write in this class.
        /// </summary>
        public void IniWriteValue(string Section, string Key, string Value)
        {
            if (Environment.UserInteractive)
            {
                RegistryReader.SetStringRegistryValue(Section, Key, Value);
            }
            else
            {
                RegistryReader.SetStringRegistryValueService(Section, Key, Value);
            }

        }

        /// <summary>
        /// Stores true as "1" and false as "0", which is the form the bool IniReadValue overload
        /// and ReloadIniValues test for.
        /// </summary>
        public void IniWriteValue(string Section, string Key, bool Value)
        {
            if (Environment.UserInteractive)
            {
                if (Value)
                {
                    RegistryReader.SetStringRegistryValue(Section, Key, "1");
                }
                else
                {
                    RegistryReader.SetStringRegistryValue(Section, Key, "0");
                }
            }
            else
            {
                if (Value)
                {
                    RegistryReader.SetStringRegistryValueService(Section, Key, "1");
                }
                else
                {
                    RegistryReader.SetStringRegistryValueService(Section, Key, "0");
                }
            }
        }

        /// <summary>
        /// Default is passed on to RegistryReader. If the result is an empty string and isNumeric
        /// is set, "0" is returned instead, so Convert.ToInt32 in ReloadIniValues sees a number
        /// rather than empty text.
        /// </summary>
        public string IniReadValue(string Section, string Key, string Default, bool isNumeric)
        {
            string RetVal;
            if (Environment.UserInteractive)
            {
                RetVal = RegistryReader.GetStringRegistryValue(Section, Key, Default);
                if (RetVal == string.Empty)
                {
                    if (isNumeric)
                    {
                        RetVal = "0";
                    }
                }
            }
            else
            {
                RetVal = RegistryReader.GetStringRegistryValueService(Section, Key, Default);
                if (RetVal == string.Empty)
                {
                    if (isNumeric)
                    {
                        RetVal = "0";
                    }
                }
            }
            return RetVal;
        }

        /// <summary>
        /// Only the exact text "0" gives false; any other stored text, including an empty string or
        /// "false", gives true.
        /// </summary>
        public bool IniReadValue(string Section, string Key, bool Default)
        {
            string sDefault, RetVal;
            if (Environment.UserInteractive)
            {
                if (Default)
                {
                    sDefault = "1";
                }
                else
                {
                    sDefault = "0";
                }
                RetVal = RegistryReader.GetStringRegistryValue(Section, Key, sDefault);
            }
            else
            {
                if (Default)
                {
                    sDefault = "1";
                }
                else
                {
                    sDefault = "0";
                }
                RetVal = RegistryReader.GetStringRegistryValueService(Section, Key, sDefault);
            }
            if (RetVal == "0")
            {
                return false;
            }
            else
            {
                return true;
            }
        }
    }
}
