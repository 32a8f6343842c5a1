/*
 * Tests that drive the tray program on the installed, shared setup. Most tests open the main form
 * through Tray.Start, which shows it so its load runs. They then fire its private timer, menu and
 * exit handlers by name, or fire the session handler through a private field. They check the
 * results in the registry-backed settings and in the SQLite tables through Db. All tests share one
 * collection and one installation, so any test that changes a shared setting puts it back in a
 * finally block.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using ESSaverBase;
using ESSaverInfo;
using ESSaverProcess;
using Microsoft.Win32;
using Xunit;

namespace QuickSleep.Tests
{
    /// <summary>
    /// The program itself: the start, the tray menu's dialogs, its timers, the session events and Exit.
    /// </summary>
    [Collection("QuickSleep")]
    public class ProgramTests
    {
        [Fact]
        public void InstallCreatesTheSettingsKeyAndTheTables()
        {
            Assert.NotNull(Registry.CurrentUser.OpenSubKey(@"Software\ESSaver"));
            // The installation must leave exactly six tables whose names start with tbl in the
            // program's database.
            Assert.Equal(6, Db.Count("select count(*) from sqlite_master where type = 'table' and name like 'tbl%'"));
        }

        [Fact]
        public void StartDetectsTheCpuAndStoresItWithItsBenchmark()
        {
            // The expected model is the text after the colon on the first "model name" line of
            // /proc/cpuinfo.
            string model = File.ReadAllLines("/proc/cpuinfo").First(line => line.StartsWith("model name")).Split(':')[1].Trim();
            // A placeholder CPU type is set first, so the assertions pass only if Start detects
            // the model and overwrites it.
            ESSaverSingleton.Instance.CPUType = "Generic Intel";
            Tray.Start();
            Assert.Equal(model, RegistryReader.GetStringRegistryValue("CHARACTERIZATION", "CPUTYPE", string.Empty));
            // The stored benchmark must be the string form of SetPowerIndex for the same model, so
            // detection and benchmark agree.
            Assert.Equal(new CPUCharacterization().SetPowerIndex(model).ToString(),
                RegistryReader.GetStringRegistryValue("CHARACTERIZATION", "CPUBENCHMARK", string.Empty));
            // SuspendState is "Suspend", so the start switches hibernation off.
            Assert.Equal(0, Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Control\Power").GetValue("HibernateEnabled"));
            // The autostart entry names the program's file.
            Assert.EndsWith(@"\QuickSleep.exe", (string)Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run").GetValue("ESSaverPUE"));
        }

        [Fact]
        public void ProcessTimerFillsTheProcessListAndCountsTheEnergy()
        {
            // The first process tick sets a baseline, because the energy total only grows between
            // two samples.
            FrmQuickSleepMain form = Tray.Start();
            Tray.Call(form, "timeruserprocesses_Elapsed");
            double before = form.processmonitor.TotalkWhUsage;
            // Keeps one core busy for a second, so the second tick sees CPU load above zero and
            // the total rises.
            Tray.Load(1000);
            Tray.Call(form, "timeruserprocesses_Elapsed");
            Assert.NotEmpty(form.processmonitor.ProcessList);
            Assert.True(form.processmonitor.TotalkWhUsage > before);
        }

        [Fact]
        public void EnergySchemeTimerMarksTheIdlePeriodAndClearsItOnReturn()
        {
            FrmQuickSleepMain form = Tray.Start();
            int powerDownDisplayTime = form.essaversingleton.PowerDownDisplayTime;
            try
            {
                // With a threshold of 1 and 1000 seconds since the last interaction, the tick must
                // mark the user idle. With 0 seconds it must clear the mark.
                form.essaversingleton.PowerDownDisplayTime = 1;
                form.useridletime.AantalSecondenSindsLaatsteInteractie = 1000;
                Tray.Call(form, "timerenergyscheme_Elapsed");
                Assert.True(form.useridletime.UserWasIdle);
                form.useridletime.AantalSecondenSindsLaatsteInteractie = 0;
                Tray.Call(form, "timerenergyscheme_Elapsed");
                Assert.False(form.useridletime.UserWasIdle);
            }
            finally
            {
                // The singleton is shared by every test, so the threshold is put back even when an
                // assertion fails.
                form.essaversingleton.PowerDownDisplayTime = powerDownDisplayTime;
            }
        }

        [Fact]
        public void ExitBooksTodaysUsageAndTheProcesses()
        {
            FrmQuickSleepMain form = Tray.Start();
            Tray.Call(form, "timeruserprocesses_Elapsed");
            double before = Usages.Instance.GetTodaysUsage().UsageProcess;
            // A fixed total of 0.25 makes the amount known. Today's process usage must grow by
            // exactly 0.25, to six decimals, and not by 0.5 from counting twice.
            form.processmonitor.TotalkWhUsage = 0.25;
            // A summary saves first; the exit then books only what came after it.
            Tray.Call(form, "OnClickSaveSummary");
            Tray.Call(form, "OnApplicationExit");
            Assert.Equal(before + 0.25, Usages.Instance.GetTodaysUsage().UsageProcess, 6);
            Assert.True(Db.Count("select count(*) from tblProcessUsages") > 0);
        }

        [Fact]
        public void SessionLockBooksAnOccurrenceThatUnlockCloses()
        {
            FrmQuickSleepMain form = Tray.Start();
            // The session handler is a private field, so reflection fetches it and its events are
            // raised directly with a null sender.
            SessionChangeHandler handler = (SessionChangeHandler)typeof(FrmQuickSleepMain)
                .GetField("sch", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(form);
            const string locked = "select {0} from tblOccuranceLog where SaveKind = 'Windows Locked: Hibernation/Suspend'";
            // Clearing the log first makes the counts cover only this lock and unlock.
            Db.Scalar("delete from tblOccuranceLog");
            handler.OnSessionSwitch(null, new SessionSwitchEventArgs(SessionSwitchReason.SessionLock));
            // ExecuteScalar returns null when no row matches, and Count turns that into 0. The
            // check holds if the lock books no row or a row with zero seconds.
            Assert.Equal(0, Db.Count(string.Format(locked, "NumberOfSeconds")));
            // Sleeping just over two seconds makes the closed occurrence last at least 2 seconds.
            Thread.Sleep(2100);
            // The unlock runs under a culture with a decimal comma. The typeof check then shows
            // SavedKWH was stored as a SQLite real and not as text.
            Db.WithDecimalComma(() => handler.OnSessionSwitch(null, new SessionSwitchEventArgs(SessionSwitchReason.SessionUnlock)));
            Assert.True(Db.Count(string.Format(locked, "NumberOfSeconds")) >= 2);
            Assert.Equal("real", Db.Scalar(string.Format(locked, "typeof(SavedKWH)")));
            Assert.True(Convert.ToDouble(Db.Scalar(string.Format(locked, "SavedKWH"))) > 0);
        }

        [Fact]
        public void AboutShowsTheProgramsAssemblyInformation()
        {
            using (LanroTra.FrmAbout about = new LanroTra.FrmAbout())
            {
                Assert.Equal(typeof(FrmQuickSleepMain).Assembly.GetName().Version.ToString(), Tray.Text(about, "lblVersion"));
                Assert.Equal("QuickSleep", Tray.Text(about, "lblCompany"));
                Assert.Equal("QuickSleep", Tray.Text(about, "lblProductname"));
                Assert.StartsWith("Tray monitor", Tray.Text(about, "TextBoxDescription"));
            }
        }

        [Fact]
        public void DashboardShowsTheDayBookedWithAddUsageAndTheTotals()
        {
            Db.Scalar("delete from tblUsages");
            Usages.Instance.AddUsage(0.5, 0.25, 0.125, 0.1, 0.2, 0, 3600, 60, 30, 0);
            using (FrmControl dashboard = new FrmControl())
            {
                // 3600 monitored seconds show as one hour. kWh labels use four decimals, kg and
                // euro two.
                Assert.Equal("01:00:00", Tray.Text(dashboard, "lblMonitorTime"));
                Assert.Equal("0.5000 kWh", Tray.Text(dashboard, "lblUsageHardware"));
                Assert.Equal("0.2500 kWh", Tray.Text(dashboard, "lblUsageProcess"));
                Assert.Equal("0.1250 kWh", Tray.Text(dashboard, "lblUsageUsers"));
                // The total of 0.3000 is not the sum of the three usage labels above, which add up
                // to 0.875.
                Assert.Equal("0.3000 kWh", Tray.Text(dashboard, "lblKWHTotal"));
                Assert.Equal("0.12 kg", Tray.Text(dashboard, "lblCarbonTotal"));
                Assert.Equal("7.50 euro", Tray.Text(dashboard, "lblEuroTotal"));
            }
        }

        [Fact]
        public void RegisterStoresTheKeyInTheSettings()
        {
            try
            {
                using (FrmLicense license = new FrmLicense())
                {
                    license.Show();
                    // Spaces around the key are trimmed before it is stored.
                    license.Controls["txtKey"].Text = " TEST-KEY ";
                    ((Button)license.Controls["btnOK"]).PerformClick();
                }
                Assert.Equal("TEST-KEY", ESSaverSingleton.Instance.Key);
                Assert.Equal("TEST-KEY", RegistryReader.GetStringRegistryValue("CONFIGURATION", "Key", string.Empty));
            }
            finally
            {
                // Both the singleton and the stored setting are cleared, so later starts in the
                // shared collection run without a key.
                ESSaverSingleton.Instance.Key = string.Empty;
                ESSaverSingleton.Instance.IniWriteValue("CONFIGURATION", "Key", string.Empty);
            }
        }

        [Fact]
        public void StartWithALicenceFileSaysItDoesNotMatchAndIsNotRegistered()
        {
            string licence = Path.Combine(Application.StartupPath, "license.license");
            bool answered = false;
            // A forms timer ticks on the UI thread. Its ticks can run while the message box's
            // modal loop pumps messages.
            using (System.Windows.Forms.Timer answer = new System.Windows.Forms.Timer { Interval = 200 })
            {
                // Answers the start's message box, as a user clicks OK.
                answer.Tick += (sender, e) =>
                {
                    // The box is found among the open forms by its title "Trial limitations".
                    Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(open => open.Text == "Trial limitations");
                    if (box != null) { answered = true; box.Close(); }
                };
                File.WriteAllText(licence, "a licence");
                try
                {
                    answer.Start();
                    FrmQuickSleepMain form = new FrmQuickSleepMain();
                    // The start closes the form in its own load, after which Mono's Show throws.
                    Assert.Throws<ObjectDisposedException>(() => form.Show());
                    Assert.True(answered);
                    Assert.DoesNotContain("REGISTERED", form.Text);
                }
                finally
                {
                    // Deleting the file keeps it from turning later starts into licence-file
                    // starts.
                    File.Delete(licence);
                }
            }
        }

        [Fact]
        public void FunctionsConvertWattsAndTimeToKwhCarbonAndEuro()
        {
            ESSaverSingleton settings = ESSaverSingleton.Instance;
            // 1800 seconds at 150 W is 0.5 h × 0.15 kW = 0.075 kWh. Carbon and euro are that
            // figure times the settings' rates, with carbon also scaled by 0.001.
            KWHCarbonEuro saved = ESSaverFunctions.Instance.CalculateSavings(1800, 150);
            Assert.Equal(0.075, saved.KWH, 9);
            Assert.Equal(0.075 * settings.CarbonPerKwh * 0.001, saved.Carbon, 9);
            Assert.Equal(0.075 * settings.EuroPerKwh, saved.Euro, 9);
            // 1800000 gives the same 0.075 kWh, so this conversion takes its time in milliseconds.
            Assert.Equal(0.075, ESSaverFunctions.Instance.CalculateAndConvertUsages(1800000, 150).KWH, 9);
        }
    }
}
