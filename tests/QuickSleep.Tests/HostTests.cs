/*
 * Runs QuickSleep's host-bound parts against the live Linux machine: real processes, /proc, an X
 * display, the registry and windows that the test shows itself. Most tests drive a singleton or a
 * tray form from Tray.Start and check what it reports, so they share that state. The tests that
 * change a scheme setting put the old value back in a finally block. ScreenSaverState reads screen
 * state back through the X screen saver extension. MovePointer makes real pointer activity with
 * xdotool, and ShowWindow gives a window time to appear before it is looked up.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using ESSaverBase;
using ESSaverProcess;
using ESSaverWMI;
using Microsoft.Win32;
using Xunit;

namespace QuickSleep.Tests
{
    /// <summary>
    /// What rests on the host: WMI (stubs/System.Management) and user32/kernel32 (stubs/win32).
    /// </summary>
    [Collection("QuickSleep")]
    public class HostTests
    {
        [Fact]
        public void ProcessCountersListAStartedProcessAndGiveIdleNoEnergy()
        {
            // With UseShellExecute false, sleep is started directly, so sleeper.Id is the process
            // that the snapshot must contain.
            using (Process sleeper = Process.Start(new ProcessStartInfo("sleep", "30") { UseShellExecute = false }))
            {
                ArrayList processes;
                WMIProcessCounters.Instance.GetUsages(out processes);
                // Killed right after the snapshot, which already holds it, so it does not outlive
                // the test.
                sleeper.Kill();
                WMIProcessData sleep = processes.Cast<WMIProcessData>().Single(p => p.ProcessID == sleeper.Id);
                // Names are reported with an .exe suffix even for a Linux program.
                Assert.Equal("sleep.exe", sleep.ProcessName);
                Assert.True(sleep.Memory > 0);
                Assert.True(sleep.PercentProcessorTime >= 0);
                Assert.Equal(0, processes.Cast<WMIProcessData>().Single(p => p.ProcessName == "idle.exe").KwhCurrent);
            }
        }

        [Fact]
        public void HardwareInfoStoresTheProcessorRows()
        {
            // The model is the text after the colon of the first "model name" line, trimmed.
            string model = File.ReadAllLines("/proc/cpuinfo").First(line => line.StartsWith("model name")).Split(':')[1].Trim();
            HardwareInfo.Instance.SaveHardwareInfo();
            // The processor's rows are stored under a category named by the model itself, and the
            // row called Name holds the model again.
            Assert.Equal(model, Db.Scalar("select Value from tblHardwareInfo where Category = @p0 and Name = 'Name'", model));
        }

        [Fact]
        public void WifiWithoutAWirelessInterfaceIsBookedAsSaved()
        {
            WMI wifi = WMI.Instance;
            Assert.False(wifi.GetWIFISignalStrength());
            double saved = wifi.TotalkWhSavedWifi;
            // One hour in milliseconds, so one update books WifiWattUsage watts for an hour, which
            // is WifiWattUsage / 1000 kWh; 2 W would add 0.002.
            wifi.RefreshInterval = 3600000;
            wifi.UpdateFigures();
            Assert.Equal(saved + WMI.WifiWattUsage / 1000, wifi.TotalkWhSavedWifi, 9);
        }

        [Fact]
        public void IdleTimeCountsAndAPointerMoveEndsIt()
        {
            UserIdleTime idle = UserIdleTime.Instance;
            // The pointer is moved first so the idle count starts from zero for this test.
            MovePointer();
            idle.UserWasIdle = false;
            int savingsTime = idle.SavingsTime;
            Thread.Sleep(3500);
            // After 3.5 s, at least 2 s must be counted, which leaves a margin for rounding and
            // update delay.
            Assert.True(idle.AantalSecondenSindsLaatsteInteractie >= 2);
            // Idle seconds below every threshold are no savings time.
            Assert.Equal(savingsTime, idle.SavingsTime);
            MovePointer();
            Assert.True(UserIdleTime.GetIdleTime() < 1000);
            Thread.Sleep(1500);
            // 1.5 s after the move the count is at most 1, so the move reset it rather than
            // letting it grow on from the earlier 3.5 s.
            Assert.True(idle.AantalSecondenSindsLaatsteInteractie <= 1);
        }

        [Fact]
        public void MonitorPowerSwitchesTheScreenSaverOnAndOff()
        {
            // Read back from the X server: state 1 after turning the monitor off and 0 after
            // turning it on.
            EnergySchemeMonitor.Instance.TurnOffMonitor();
            Assert.Equal(ScreenSaverOn, ScreenSaverState());
            EnergySchemeMonitor.Instance.TurnOnMonitor();
            Assert.Equal(ScreenSaverOff, ScreenSaverState());
        }

        [Fact]
        public void MouseMoveOverTheTrayFormTurnsTheMonitorBackOn()
        {
            FrmQuickSleepMain form = Tray.Start();
            string windowsL = form.essaversingleton.IniReadValue("SCHEME", "WindowsL", "LockSystem", false);
            try
            {
                // With AlwaysDisableMonitor set and reloaded, the mouse-move handler must wake a
                // monitor that was just turned off.
                form.essaversingleton.IniWriteValue("SCHEME", "WindowsL", "AlwaysDisableMonitor");
                form.essaversingleton.ReloadIniValues();
                form.energyscheme.TurnOffMonitor();
                Tray.Call(form, "FrmQuickSleepMain_MouseMove");
                Assert.Equal(ScreenSaverOff, ScreenSaverState());
            }
            finally
            {
                // Restored and reloaded even when an assertion fails, so later tests see the
                // former scheme.
                form.essaversingleton.IniWriteValue("SCHEME", "WindowsL", windowsL);
                form.essaversingleton.ReloadIniValues();
            }
        }

        [Fact]
        public void UserProcessTimerListsAnOpenWindowByItsTitle()
        {
            // An application is kept when a process of its title runs, as this test's own does.
            string title = Process.GetCurrentProcess().ProcessName;
            FrmQuickSleepMain form = Tray.Start();
            using (Form window = ShowWindow(title))
            using (Form focused = ShowWindow("QuickSleep test window"))
            {
                Tray.Call(form, "timerproces_Elapsed");
                ActiveApplications applications = form.userprocessmonitor.activeApplications;
                ActiveApplication unfocused = applications.ApplicationList.Single(application => application.ApplicationName == title);
                // The window without the focus is marked suspended.
                Assert.Equal(ApplicationStatus.Suspended, unfocused.Status);
                // A title that names no process is kept with the process of its window.
                Assert.Equal(Process.GetCurrentProcess().Id, applications.ApplicationList.Single(application => application.ApplicationName == "QuickSleep test window").Pid);

                // Unfocused for an hour, past the threshold: two passes add the hour once and count the application once.
                unfocused.TimeOfLastFocus = DateTime.Now.AddHours(-1);
                // The baselines are taken after the hour was set back, so the two passes below
                // must add about 3600 s and exactly one program.
                int seconds = applications.TotalSuspendedSeconds, programs = form.userprocessmonitor.NumberOfSuspendedPrograms;
                Tray.Call(form, "timerproces_Elapsed");
                Tray.Call(form, "timerproces_Elapsed");
                // The range allows for rounding and for seconds passing during the passes; if the
                // hour were counted on both passes, the difference would be about 7200.
                Assert.InRange(applications.TotalSuspendedSeconds - seconds, 3599, 3605);
                Assert.Equal(programs + 1, form.userprocessmonitor.NumberOfSuspendedPrograms);
            }
        }

        [Fact]
        public void FindWindowFindsAWindowByItsTitleAndGivesZeroForNone()
        {
            using (Form window = ShowWindow("QuickSleep test window"))
            {
                Assert.NotEqual(0, Win32Api.FindWindow(null, "QuickSleep test window"));
            }
            Assert.Equal(0, Win32Api.FindWindow(null, "No window has this title"));
        }

        [Fact]
        public void UsbHandlerListsTheInputDevicesWithTheirDescriptionsAndSavesThem()
        {
            // Windows keeps each device's description under Enum\<bus>\<device>\<instance>.
            uint count = 0;
            int size = Marshal.SizeOf(typeof(UsbHandler.RAWINPUTDEVICELIST));
            // Called first with a null buffer to get the device count, then again to fill a buffer
            // sized for that many records.
            UsbHandler.GetRawInputDeviceList(IntPtr.Zero, ref count, (uint)size);
            IntPtr list = Marshal.AllocHGlobal(size * (int)count);
            UsbHandler.GetRawInputDeviceList(list, ref count, (uint)size);
            for (int i = 0; i < count; i++)
            {
                UsbHandler.RAWINPUTDEVICELIST device = (UsbHandler.RAWINPUTDEVICELIST)Marshal.PtrToStructure(list + size * i, typeof(UsbHandler.RAWINPUTDEVICELIST));
                uint length = 0;
                UsbHandler.GetRawInputDeviceInfo(device.hDevice, 0x20000007, IntPtr.Zero, ref length);
                IntPtr name = Marshal.AllocHGlobal((int)length);
                UsbHandler.GetRawInputDeviceInfo(device.hDevice, 0x20000007, name, ref length);
                // Dropping the first four characters and splitting on '#' gives bus, device and
                // instance; for instance 7, the description is "Test device 7".
                string[] parts = Marshal.PtrToStringAnsi(name).Substring(4).Split('#');
                Registry.LocalMachine.CreateSubKey(string.Format(@"System\CurrentControlSet\Enum\{0}\{1}\{2}", parts[0], parts[1], parts[2]))
                    .SetValue("DeviceDesc", "Test device " + parts[2]);
                Marshal.FreeHGlobal(name);
            }
            Marshal.FreeHGlobal(list);
            Assert.True(count > 0);

            UsbHandler usb = new UsbHandler();
            usb.getNumOfDevices();
            // There must be one entry per raw input device, each as number|description|type, with
            // the description taken from the keys written above.
            Assert.Equal((int)count, usb.DeviceList.Count);
            Assert.All(usb.DeviceList, entry => Assert.Matches(@"^\d+\|Test device \d+\|(MOUSE|KEYBOARD|HID)$", entry));

            string xmlFile = Path.Combine(Path.GetTempPath(), "quicksleep-usb.xml");
            // The XML goes to a temp file, so the program's own file is left as it is.
            usb.essaverIniFile.USBXMLFile = xmlFile;
            usb.SaveXML();
            Assert.Contains(usb.DeviceList[0].Split('|')[1], File.ReadAllText(xmlFile));
        }

        /// <summary>
        /// The caller disposes the returned window. DoEvents pumps pending messages, and the 200 ms
        /// pause lets the window appear before it is looked up.
        /// </summary>
        private static Form ShowWindow(string title)
        {
            Form window = new Form { Text = title };
            window.Show();
            Application.DoEvents();
            Thread.Sleep(200);
            return window;
        }

        private static void MovePointer()
        {
            // Moves the pointer 5 pixels right and down as real input. Waiting for exit makes sure
            // the move is done before idle time is read.
            using (Process move = Process.Start(new ProcessStartInfo("xdotool", "mousemove_relative -- 5 5") { UseShellExecute = false }))
            {
                move.WaitForExit();
            }
        }

        private const int ScreenSaverOff = 0;
        private const int ScreenSaverOn = 1;

        /// <summary>
        /// Mirrors the native XScreenSaverInfo layout. The unsigned long fields are UIntPtr so
        /// their width follows the platform.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct XScreenSaverInfo
        {
            public IntPtr Window;
            public int State;
            public int Kind;
            public UIntPtr TilOrSince;
            public UIntPtr Idle;
            public UIntPtr EventMask;
        }

        [DllImport("libX11.so.6")]
        private static extern IntPtr XOpenDisplay(string name);

        [DllImport("libX11.so.6")]
        private static extern int XCloseDisplay(IntPtr display);

        [DllImport("libX11.so.6")]
        private static extern IntPtr XDefaultRootWindow(IntPtr display);

        [DllImport("libXss.so.1")]
        private static extern int XScreenSaverQueryInfo(IntPtr display, IntPtr drawable, ref XScreenSaverInfo info);

        private static int ScreenSaverState()
        {
            // A null name opens the display named by the DISPLAY environment variable.
            IntPtr display = XOpenDisplay(null);
            XScreenSaverInfo info = new XScreenSaverInfo();
            XScreenSaverQueryInfo(display, XDefaultRootWindow(display), ref info);
            XCloseDisplay(display);
            return info.State;
        }
    }
}
