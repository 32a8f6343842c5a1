using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Timers;
using ErrorLogger;

namespace ESSaverBase
{
    /// <summary>
    /// Counts seconds since the last user input by polling once per second, and keeps running idle
    /// and savings counters alongside.
    /// </summary>
    public class UserIdleTime
    {
        public int AantalSecondenSindsLaatsteInteractie;

        private static UserIdleTime _instance;

        protected long LaatstGemetenGetal;

        /// <summary>
        /// Import needed to determine having the user is idle or not.
        /// </summary>
        /// <param name="plii"></param>
        /// <returns></returns>
        [DllImport("User32.dll", SetLastError = true)]
        private static extern bool GetLastInputInfo(ref LASTINPUTINFO plii);

        [DllImport("User32.dll", SetLastError = false)]
        public static extern bool LockWorkStation();

        [DllImport("Kernel32.dll", SetLastError = false)]
        private static extern UInt32 GetLastError();

        private readonly ESSaverSingleton ess = ESSaverSingleton.Instance;

        /// <summary>
        /// Savingstime: Dit is de tijd dat een computer idle staat, NADAT de ingestelde threshold is bereikt.
        /// Dus de tijd dat ESSaver zijn energiebesparingstechnieken kan toepassen.
        /// </summary>
        [Description("Savingstime: Dit is de tijd dat een computer idle staat, NADAT de ingestelde threshold is bereikt. " +
                                 "Dus de tijd dat ESSaver zijn energiebesparingstechnieken kan toepassen.")]
        public int SavingsTime;

        protected Timer TimerUserInteraction;
        /// <summary>
        /// Incremented once per idle second and never reset within this class.
        /// </summary>
        public int TotaalIdle;

        /// <summary>
        /// UserWasIdle for keeping track that the system has detected the system was idle too long
        /// </summary>
        [Description("UserWasIdle for keeping track that the system has detected the system was idle too long")]
        public bool UserWasIdle;

        /// <summary>
        /// The timer starts as soon as the single instance exists and fires every 1000 ms, so each
        /// counter step is one second. System.Timers raises Elapsed on thread-pool threads.
        /// </summary>
        private UserIdleTime()
        {
            TimerUserInteraction = new Timer();
            TimerUserInteraction.BeginInit();

            TimerUserInteraction.Interval = 1000;
            TimerUserInteraction.Elapsed += TimerUserInteraction_Elapsed;
            TimerUserInteraction.EndInit();

            TimerUserInteraction.Enabled = true;
        }

        public static UserIdleTime Instance
        {
            get
            {
                if (_instance == null) {
                    _instance = new UserIdleTime ();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Returns milliseconds since the last input. Both values are cast to uint so the
        /// subtraction still gives the right span after TickCount wraps past int.MaxValue.
        /// </summary>
        public static uint GetIdleTime()
        {
            var lastInputInfo = new LASTINPUTINFO();
            lastInputInfo.cbSize = (uint) Marshal.SizeOf (lastInputInfo);
            GetLastInputInfo (ref lastInputInfo);

            return (uint)Environment.TickCount - (uint)lastInputInfo.dwTime;
        }

        public static long GetTickCount()
        {
            return Environment.TickCount;
        }

        /// <summary>
        /// Returns the tick count at the last input. If the call fails, it throws with the Win32
        /// error code, which the timer handler logs.
        /// </summary>
        public static long GetLastInputTime()
        {
            var lastInputInfo = new LASTINPUTINFO();
            lastInputInfo.cbSize = (uint) Marshal.SizeOf (lastInputInfo);

            if (!GetLastInputInfo (ref lastInputInfo)) {
                throw new Exception (Marshal.GetLastWin32Error().ToString());
            }
            return lastInputInfo.dwTime;
        }

        private void TimerUserInteraction_Elapsed(object sender, ElapsedEventArgs e)
        {
            try {
                var lastInputTime = GetLastInputTime();


                if (lastInputTime != LaatstGemetenGetal) {
                    LaatstGemetenGetal = GetLastInputTime();

//if old value not equal zero than computer not idle
                    if (LaatstGemetenGetal != 0) {
                        AantalSecondenSindsLaatsteInteractie = 0;
                    }
                } else {
//old and new value are equal than system is idle
                    AantalSecondenSindsLaatsteInteractie += 1; //One second more
                    TotaalIdle += 1; //Total number of idle time is one second more

                    // Each minute setting is multiplied by 60 before comparing, so a Threshold of
                    // 5 is compared against 300 seconds. Savings time counts once one of them is passed.
                    if (((ess.PowerDownDisplayTime*60) < AantalSecondenSindsLaatsteInteractie) ||
                        ((ess.Threshold * 60) < AantalSecondenSindsLaatsteInteractie) ||
                        ((ess.PowerDownHDTime * 60) < AantalSecondenSindsLaatsteInteractie) ||
                        ((ess.PowerDownUSBTime * 60) < AantalSecondenSindsLaatsteInteractie)) {
                        SavingsTime++;
                    }
                }

                //Tijd verhogen zolang UserWasIdle = true
                if (UserWasIdle) {
                    // When both conditions hold in the same tick, SavingsTime rises by two.
                    SavingsTime++;
                }

            } catch (Exception ex) {
                var logger = new ErrorLogger.ErrorLogger ();
                logger.WriteToErrorLog (ex.Message, ex.StackTrace, ex.InnerException + ("UserIdleTime"));
            }
        }
    }
}
