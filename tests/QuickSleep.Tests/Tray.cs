using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace QuickSleep.Tests
{
    /// <summary>
    /// Starts the tray form as Program.Main does (OnLoad runs when it is shown), and reaches its
    /// handlers as the timers, the menu and the session events call them.
    /// </summary>
    public static class Tray
    {
        public static FrmQuickSleepMain Start()
        {
            FrmQuickSleepMain form = new FrmQuickSleepMain();
            form.Show();
            Application.DoEvents();
            return form;
        }

        public static void Call(object target, string handler)
        {
            target.GetType().GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)
                .Invoke(target, new object[] { null, null });
        }

        public static string Text(Control form, string name)
        {
            return form.Controls.Find(name, true).Single().Text;
        }

        /// <summary>
        /// Keeps one core busy for a while, so that the CPU load is above 0.
        /// </summary>
        public static void Load(int milliseconds)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (watch.ElapsedMilliseconds < milliseconds)
            {
                Math.Sqrt(watch.ElapsedTicks);
            }
        }
    }
}
