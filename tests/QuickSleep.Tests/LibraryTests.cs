/*
 * Calls the library parts directly against the database made from the program's schema, the
 * registry and the files next to the assembly. It checks return values and also stored rows
 * through the Db helper, which runs SQL with @p0 parameters. Db.WithDecimalComma runs a block
 * under a decimal-comma culture, so that numbers booked there must read back the same. Tests that
 * touch shared tables, singletons, registry values or files mostly clear those tables first, or
 * save the old value and restore it in a finally block.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using ErrorLogger;
using ESSaverBase;
using ESSaverInfo;
using ESSaverProcess;
using LanroTra;
using Microsoft.Win32;
using Xunit;

namespace QuickSleep.Tests
{
    /// <summary>
    /// The calls that the parts offer their callers, on the database that the program's schema makes.
    /// </summary>
    [Collection("QuickSleep")]
    public class LibraryTests
    {
        [Fact]
        public void UsagesBookADayAddToItTotalItAndMarkItSent()
        {
            // Cleared first so that the counts below see only this test's rows.
            Db.Scalar("delete from tblUsages");
            Usages usages = Usages.Instance;
            // The amounts are booked as numbers under a decimal-comma culture too.
            Db.WithDecimalComma(() =>
            {
                usages.AddUsage(0.5, 0.25, 0, 0.5, 1, 0, 100, 10, 5, 0);
                usages.AddUsage(0.25, 0.25, 0, 0.5, 1, 0, 50, 10, 5, 0);
            });
            // Both calls land on today's row. The seventh arguments 100 + 50 give MonitorTime 150,
            // the first arguments 0.5 + 0.25 give UsageHardware 0.75, and the second arguments
            // 0.25 + 0.25 give UsageProcess 0.5.
            UsagesStruct today = usages.GetTodaysUsage();
            Assert.Equal(150, today.MonitorTime);
            Assert.Equal(0.75, today.UsageHardware, 6);
            Assert.Equal(0.5, today.UsageProcess, 6);
            Assert.Equal(1, Db.Count("select count(*) from tblUsages"));

            // A full day of monitoring is booked on the day before.
            usages.AddUsage(1, 0, 0, 0, 0, 0, 86400, 0, 0, 0);
            // With true, FormatESSaverDatetime drops the time, so this counts the row dated the
            // day before.
            Assert.Equal(1, Db.Count("select count(*) from tblUsages where Datum = @p0",
                ESSaverSingleton.Instance.FormatESSaverDatetime(DateTime.Now.AddDays(-1), true)));

            // The hardware total adds all three bookings, 0.5 + 0.25 + 1 = 1.75. The kWh total
            // goes to the registry as text with four decimals and a point.
            usages.CalculateTotals();
            Assert.Equal(1.75, usages.TotalUsageHardware, 6);
            Assert.Equal("3.0000", RegistryReader.GetStringRegistryValue(ESSaverSingleton.REGSECTION_TOTALS, ESSaverSingleton.REGVALUE_KWH, string.Empty));

            // Of the two rows, only today's is marked sent.
            usages.SetUsagesSend(DateTime.Now);
            Assert.Equal(1, Db.Count("select count(*) from tblUsages where SentToWeb = 1"));
        }

        [Fact]
        public void OccurrenceIsInsertedOnceAndThenAddedTo()
        {
            Db.Scalar("delete from tblOccuranceLog");
            Db.WithDecimalComma(() => OccuranceLog.Instance.FindAddUpdateOccuranceSQlite("Test save", 600, 0.5, 0.2, 0.1, true));
            // Same SaveKind, so this adds to the row: 600 + 300 = 900 s and 0.5 + 0.25 = 0.75 kWh,
            // in one row.
            OccuranceLog.Instance.FindAddUpdateOccuranceSQlite("Test save", 300, 0.25, 0.1, 0.05, true);
            Assert.Equal(1, Db.Count("select count(*) from tblOccuranceLog"));
            Assert.Equal(900, Db.Count("select NumberOfSeconds from tblOccuranceLog where SaveKind = 'Test save'"));
            Assert.Equal(0.75, Convert.ToDouble(Db.Scalar("select SavedKWH from tblOccuranceLog")), 6);
        }

        [Fact]
        public void ProcessUsagesAreInsertedAndThenAddedTo()
        {
            ProcessMonitor monitor = ProcessMonitor.Instance;
            ArrayList processes = monitor.ProcessList;
            try
            {
                WMIProcessData process = new WMIProcessData { ProcessName = "quicksleep-test.exe", KWHTotal = 0.5, Memory = 2048, StartDate = DateTime.Now };
                // The monitor's list is swapped for one known process and put back in the finally
                // block.
                monitor.ProcessList = new ArrayList { process };
                monitor.SaveProcessUsages();
                // A second save adds only the energy counted since the first.
                process.KWHTotal += 0.25;
                monitor.SaveProcessUsages();
                // The result is 0.5 from the first save plus the 0.25 gained since; storing the
                // full total on both saves would give 1.25.
                Assert.Equal(0.75, Convert.ToDouble(Db.Scalar("select KWHTotal from tblProcessUsages where ProcessName = 'quicksleep-test.exe'")), 6);
            }
            finally
            {
                monitor.ProcessList = processes;
            }
        }

        [Fact]
        public void KillEndsTheProcessesMarkedWithAShutdownDate()
        {
            // A copy of sleep under a name that only this test uses: Kill ends every process of the name.
            string program = Path.Combine(Path.GetTempPath(), "qskilltest");
            File.Copy("/bin/sleep", program, true);
            using (Process process = Process.Start(new ProcessStartInfo(program, "30") { UseShellExecute = false }))
            {
                Db.Scalar("delete from tblProcessUsages where ShutdownDatum is not null");
                // Names carry the .exe suffix although the copied program has none.
                Db.Scalar("insert into tblProcessUsages(ProcessName, ShutdownDatum) values('qskilltest.exe', @p0)", "20200101000000");
                // Kill returns how many processes it ended, here 1, and the copy must exit within
                // 5 s.
                Assert.Equal(1, new KillProcess().Kill());
                Assert.True(process.WaitForExit(5000));
            }
            using (Process process = Process.Start(new ProcessStartInfo(program, "30") { UseShellExecute = false }))
            {
                // The marked row is still in place, so CalculateProcessSavings also ends the
                // second copy and returns 1.
                Assert.Equal(1, new KillProcess().CalculateProcessSavings(0));
                Assert.True(process.WaitForExit(5000));
            }
        }

        [Fact]
        public void PueUsagesStoreOnlyMonitoredProcessesAndTheEventLogGetsTheEntries()
        {
            // AddProcessUsagesPUE stores only names in this registry list, so the second call
            // below adds no row.
            RegistryReader.SetStringRegistryValue("PUEPROCESSESMONITORED", "ProcessesMonitored", "quicksleep-pue.exe");
            PUEProcessUsages pue = new PUEProcessUsages();
            pue.AddProcessUsagesPUE(new WMIProcessData { ProcessName = "quicksleep-pue.exe", PercentProcessorTime = 5 });
            pue.AddProcessUsagesPUE(new WMIProcessData { ProcessName = "unmonitored.exe", PercentProcessorTime = 5 });
            Assert.Equal(1, Db.Count("select count(*) from tblProcessUsagesPUE where ProcessName = 'quicksleep-pue.exe'"));
            Assert.Equal(0, Db.Count("select count(*) from tblProcessUsagesPUE where ProcessName = 'unmonitored.exe'"));

            pue.AddProcessUsagesToEventLog(new WMIProcessData { ProcessName = "quicksleep-pue.exe", PercentProcessorTime = 5 });
            // The event log outlives a run, so this run's entry has a user name of its own.
            string user = "tester" + DateTime.Now.Ticks;
            pue.SaveDailyUsages(new ESSaverReportFields { UserName = user, KWH = 0.5, KWHHardwareSaved = 0.25 }, string.Empty);
            // Process entries start with "ESSaverData:" and carry the name between pipes. The
            // daily entry writes kWh figures with nine decimals, so 0.5 becomes 0.500000000.
            string[] entries = new EventLog("ESSaver").Entries.Cast<EventLogEntry>().Select(entry => entry.Message).ToArray();
            Assert.Contains(entries, message => message.StartsWith("ESSaverData:") && message.Contains("|quicksleep-pue.exe|"));
            Assert.Contains(entries, message => message.StartsWith("DailyUsage|" + user + "|") && message.Contains("|0.500000000|") && message.Contains("|0.250000000|"));
        }

        [Fact]
        public void CharacteristicsAreStoredCheckedLoadedAndDeleted()
        {
            Characteristics characteristics = new Characteristics();
            // The name is stored trimmed, since the check by "Test CPU" finds it. The text holds
            // two '@'-ended records of three '|' fields each.
            Assert.True(characteristics.GetCharacteristics(" Test CPU ", "10|20|30@15|40|80@"));
            Assert.True(characteristics.CheckCharacteristics("Test CPU"));

            string cpuType = RegistryReader.GetStringRegistryValue("CHARACTERIZATION", "CPUTYPE", string.Empty);
            // The loader takes the CPU type from the registry, so it is pointed at the test rows
            // here and restored in the finally block.
            RegistryReader.SetStringRegistryValue("CHARACTERIZATION", "CPUTYPE", "Test CPU");
            try
            {
                EnergyCharacterization energy = EnergyCharacterization.Instance;
                energy.LoadCharacterisation();
                // The record 15|40|80 is loaded under the key 40, its middle field.
                Assert.Equal(65, energy.CpuDictionary[40], 6);
                Assert.Equal(15, energy.MemoryDictionary[40], 6);
                Assert.Equal(8, energy.FindWattUsage(0, 40, 0, 0, 0).GraphicsWatt, 6);
            }
            finally
            {
                RegistryReader.SetStringRegistryValue("CHARACTERIZATION", "CPUTYPE", cpuType);
            }
            // With no CPU type stored, a CPU of the table is loaded.
            RegistryReader.SetStringRegistryValue("CHARACTERIZATION", "CPUTYPE", string.Empty);
            try
            {
                // Cleared so that a non-empty dictionary shows this load filled it.
                EnergyCharacterization.Instance.CpuDictionary.Clear();
                EnergyCharacterization.Instance.LoadCharacterisation();
                Assert.NotEmpty(EnergyCharacterization.Instance.CpuDictionary);
            }
            finally
            {
                RegistryReader.SetStringRegistryValue("CHARACTERIZATION", "CPUTYPE", cpuType);
            }

            Assert.True(characteristics.DeleteOldCharacteristics("Test CPU"));
            Assert.False(characteristics.CheckCharacteristics("Test CPU"));
            // A record of two fields fails the call; the record before it stays.
            Assert.False(characteristics.GetCharacteristics("Short CPU", "10|20|30@15|40@"));
            Assert.Equal(1, Db.Count("select count(*) from tblCharacteristics where CPUName = 'Short CPU'"));
        }

        [Fact]
        public void PowerIndexIsTheListedScoreElseTheDefault()
        {
            // Benchmarks.csv lies next to the assembly, one "name;score" per line, and the first
            // line's score is expected for its name.
            string benchmarks = Path.Combine(Path.GetDirectoryName(typeof(CPUCharacterization).Assembly.Location), "Benchmarks.csv");
            string listed = File.ReadAllLines(benchmarks)[0];
            CPUCharacterization cpu = new CPUCharacterization();
            Assert.Equal(int.Parse(listed.Split(';')[1]), cpu.SetPowerIndex(listed.Split(';')[0]));
            Assert.Equal(5840, cpu.SetPowerIndex("Intel(R) Core(TM) i5-2400 CPU @ 3.10GHz"));
            // A name not in the file gives the default 2900, and the line added below shows that a
            // score that is not a number does too.
            Assert.Equal(2900, cpu.SetPowerIndex("Unlisted CPU"));
            File.AppendAllText(benchmarks, "Malformed CPU;fast" + Environment.NewLine);
            try
            {
                Assert.Equal(2900, cpu.SetPowerIndex("Malformed CPU"));
            }
            finally
            {
                // The malformed line is removed again, so the file is as it was before.
                File.WriteAllLines(benchmarks, File.ReadAllLines(benchmarks).Where(line => !line.StartsWith("Malformed")));
            }
        }

        [Fact]
        public void SettingsAreWrittenAndReadBack()
        {
            ESSaverSingleton settings = ESSaverSingleton.Instance;
            int threshold = settings.Threshold;
            settings.Threshold = 45;
            // 45 is written, the value in memory is cleared, and ReloadIniValues must read 45
            // back; after that the old threshold is written again.
            settings.SetIniValues();
            settings.Threshold = 0;
            settings.ReloadIniValues();
            Assert.Equal(45, settings.Threshold);
            settings.Threshold = threshold;
            settings.SetIniValues();

            IniFile ini = new IniFile(string.Empty);
            ini.IniWriteValue("TEST", "Flag", true);
            ini.IniWriteValue("TEST", "Text", "value");
            Assert.True(ini.IniReadValue("TEST", "Flag", false));
            // A missing key gives the default passed in, for ini booleans and for registry strings
            // alike.
            Assert.True(ini.IniReadValue("TEST", "Missing", true));
            Assert.Equal("value", ini.IniReadValue("TEST", "Text", "default"));
            Assert.Equal("default", RegistryReader.GetStringRegistryValue("TEST", "Missing", "default"));
        }

        [Fact]
        public void SettingsFormatDatesHashPasswordsAndScoreSavings()
        {
            ESSaverSingleton settings = ESSaverSingleton.Instance;
            DateTime moment = new DateTime(2026, 3, 4, 5, 6, 7);
            // Fourteen digits: year, month, day, hour, minute, second. With true the time part
            // becomes zeros, and GetESSaverDateTime parses both forms back.
            Assert.Equal("20260304050607", settings.FormatESSaverDatetime(moment, false));
            Assert.Equal("20260304000000", settings.FormatESSaverDatetime(moment, true));
            Assert.Equal(moment, settings.GetESSaverDateTime("20260304050607", false));
            Assert.Equal(moment.Date, settings.GetESSaverDateTime("20260304050607", true));
            // BuildPassword gives a 32-digit lowercase hex digest, compared here with a fixed
            // value.
            Assert.Equal("9098b617171e5464c43a69093fed6963", settings.BuildPassword("abc"));
            Assert.True(settings.IsTextValidated("120"));
            Assert.False(settings.IsTextValidated("12a"));
            // The expected score is written as 0.5 × 2 × π / 2, which is π/2 or about 1.5708,
            // checked to nine decimals.
            Assert.Equal(0.5 * 2 * Math.PI / 2, settings.CalculateSaveScore(100, 60, 30, 2), 9);
        }

        [Fact]
        public void AutostartWritesItsRunEntryOnce()
        {
            // The flag is cleared and the Run entry removed, so the first call starts from
            // neither.
            RegistryReader.SetStringRegistryValue("CONFIGURATION", "Autostartmonitor", "0");
            Util.UnSetAutoStart("ESSaverPUE");
            new Autostart().SetAutoStart("Quicksleep");
            Assert.NotNull(Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run").GetValue("ESSaverPUE"));
            // The first call writes the ESSaverPUE Run entry and sets the flag to "1".
            Assert.Equal("1", RegistryReader.GetStringRegistryValue("CONFIGURATION", "Autostartmonitor", "0"));
            Util.UnSetAutoStart("ESSaverPUE");
            new Autostart().SetAutoStart("Quicksleep");
            // With the flag at "1", the second call writes nothing, so the entry removed just
            // before stays missing.
            Assert.Null(Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run").GetValue("ESSaverPUE"));
        }

        [Fact]
        public void TrialCountsFromTheStoredInstallDate()
        {
            // The date is stored without its time, and the days since are rounded.
            GarlefenFunctions trial = new GarlefenFunctions();
            Assert.True(trial.SetInstallDate());
            string text = trial.GetHashPowerForEXX();
            // Elapsed days are today's fraction, rounded. At 15:00 that is 0.625, which gives 1,
            // and the text then says 29 days; before noon it gives 0 and 30 days.
            Assert.Equal(Math.Round((DateTime.Now - DateTime.Today).TotalDays), trial.TrialDaysLeft);
            Assert.Equal("Trial period. Still: " + (30 - trial.TrialDaysLeft) + " days.", text);
        }

        [Fact]
        public void LinkerTimestampIsReadFromThePeHeader()
        {
            byte[] header = new byte[256];
            // Offset 60 of a PE file holds the PE header's offset, here 128. The timestamp lies 8
            // bytes further, at 136, after the four-byte signature, the machine field and the
            // section count.
            BitConverter.GetBytes(128).CopyTo(header, 60);
            BitConverter.GetBytes(86400).CopyTo(header, 136);
            string file = Path.Combine(Path.GetTempPath(), "quicksleep-header.bin");
            File.WriteAllBytes(file, header);
            DateTime expected = new DateTime(1970, 1, 2);
            // 86400 seconds is one day after the Unix epoch, and the expected value is shifted by
            // the whole hours of the local UTC offset.
            Assert.Equal(expected.AddHours(TimeZone.CurrentTimeZone.GetUtcOffset(expected).Hours), new AboutInfo().RetrieveLinkerTimestamp(file));
        }

        [Fact]
        public void ErrorLoggerAppendsEntries()
        {
            // The logger writes under ApplicationData, in a folder named by its constructor
            // argument.
            string log = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "QuickSleepTest", "Errors", "errlog.txt");
            ErrorLogger.ErrorLogger logger = new ErrorLogger.ErrorLogger("QuickSleepTest");
            logger.WriteToErrorLog("first", "trace", "Test");
            logger.WriteToErrorLog("second", "trace", "Test", true);
            logger.WriteToErrorLog("third", "trace", "Test", false);
            string text = File.ReadAllText(log);
            Assert.Contains("Message: first", text);
            Assert.Contains("Message: second", text);
            // An entry is written without the fourth argument and with true, but not with false.
            Assert.DoesNotContain("Message: third", text);
        }

        [Fact]
        public void DevicePowerFollowsTheFirstMatchingRule()
        {
            DevicePowerUsages devices = new DevicePowerUsages();
            // This name holds both Storage and Keyboard but gets 1.75, not the storage figure 5.3,
            // so an earlier rule wins. Surrounding spaces do not stop the mouse rule, an unknown
            // name gets 1.0, and null gets 0.
            Assert.Equal(1.75, devices.FindPowerUsage("USB Storage HID Keyboard Device"));
            Assert.Equal(5.3, devices.FindPowerUsage("USB Mass Storage Device"));
            Assert.Equal(2.01, devices.FindPowerUsage(" HID-compliant mouse "));
            Assert.Equal(1.0, devices.FindPowerUsage("Unknown device"));
            Assert.Equal(0.0, devices.FindPowerUsage(null));
        }

        [Fact]
        public void OsVersionAndTheInverseTimerPercentage()
        {
            // This host's version is not recognized, so the text is the fallback followed by a
            // revision.
            Assert.StartsWith("Unbekannte Windows-Version, Revision ", new OSVersion().OSVersionString);
            // With both start values 0, a count of 25 in 100 gives 75 and 100 in 100 gives 0: the
            // percentage is the share not counted.
            Assert.Equal(75, WMIProcessCounters.CalculatePerf100NsecTimerInv(25, 100, 0, 0));
            Assert.Equal(0, WMIProcessCounters.CalculatePerf100NsecTimerInv(100, 100, 0, 0));
        }
    }
}
