/*
 * Sets the thread's culture from the registry's CONFIGURATION/Language value when its single
 * instance is first created, and switches the display on or off with Win32 calls. TurnOffMonitor
 * and TurnOnMonitor each first store the foreground window's handle in Handle, then send a system
 * command to that window to change monitor power. ProcessEnergyScheme only records the current
 * time in SuspendTime.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using ErrorLogger;

using ESSaverInfo;
using System.Timers;
using System.Resources;
using System.Globalization;
using ESSaverProcess;


namespace ESSaverBase
{
    public sealed class EnergySchemeMonitor
    {
        /// <summary>
        /// Holds the single object that Instance creates on its first access.
        /// </summary>
        private static EnergySchemeMonitor _instance;
        /// <summary>
        /// Set by GetActiveWindow just before each SendMessage, so it always names the window that
        /// was in front at that moment.
        /// </summary>
        private int Handle;
        public double CurrentWattUsage;
        
        public DateTime SuspendTime;
        public double TotalkWhSaved;
        public double TotalkWhUsage;

        /// <summary>
        /// A field initializer, so it is read from the registry before the constructor body uses
        /// it; a value that is not a valid culture name makes the CultureInfo constructor throw.
        /// </summary>
        readonly string strCulture = RegistryReader.GetStringRegistryValue("CONFIGURATION", "Language", "en-US");
        

       
        const int SC_MONITORPOWER = 0xf170;
        const int WM_SYSCOMMAND = 0x0112;

        /// <summary>
        /// Standard lParam values for SC_MONITORPOWER: -1 powers the display on, 1 selects low
        /// power and 2 powers it off.
        /// </summary>
        const int MONITOR_ON = -1;
        const int MONITOR_OFF = 2;
        const int MONITOR_STANBY = 1;



        /// <summary>
        /// Changes the culture of whichever thread first reads Instance; other threads keep their
        /// own culture.
        /// </summary>
        private EnergySchemeMonitor()
        {
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(strCulture);
            System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(strCulture);

        }


        public static EnergySchemeMonitor Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new EnergySchemeMonitor();
                }
                return _instance;
            }
        }

        [DllImport("user32.dll")]
        private static extern int GetForegroundWindow();

        [DllImport("user32.dll")]
        private static extern int GetWindowText(int hWnd, StringBuilder text, int count);

        private void GetActiveWindow()
        {
            Handle = GetForegroundWindow();
        }

        [DllImport("user32.dll")]
        public static extern int SendMessage(int hWnd, // handle to destination window 
                                            int Msg, // message 
                                            int wParam, // first message parameter
                                            int lParam // second message parameter
                                            );

        public bool SetEnergyScheme(ESSaverEnergyScheme scheme)
        {
            try
            {
                var OSVersion = "WINXP";
                switch (OSVersion)
                {
                    case "WINXP":

                        break;
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public void ProcessEnergyScheme()
        {
                SuspendTime = DateTime.Now;
        }

        /// <summary>
        /// The power command only needs some top-level window to receive WM_SYSCOMMAND, so the
        /// foreground window is used. SendMessage waits until that window has handled the message.
        /// </summary>
        public void TurnOffMonitor(){
            GetActiveWindow();
            SendMessage(Handle, WM_SYSCOMMAND, SC_MONITORPOWER, MONITOR_OFF);
        }

        public void TurnOnMonitor()
        {
            GetActiveWindow();
            SendMessage(Handle, WM_SYSCOMMAND, SC_MONITORPOWER, MONITOR_ON);
        }
    }
}
