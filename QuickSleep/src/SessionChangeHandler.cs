using System;
using ESSaverBase;
using Microsoft.Win32;

namespace QuickSleep
{
    /// <summary>
    /// Books the time that Windows is locked as an occurrence, and switches the monitor off on
    /// lock when the WindowsL setting asks for it.
    /// </summary>
    public class SessionChangeHandler
    {
        private readonly FrmQuickSleepMain form;

        public SessionChangeHandler(FrmQuickSleepMain form)
        {
            this.form = form;
            SystemEvents.SessionSwitch += OnSessionSwitch;
        }

        public void OnSessionSwitch(object sender, SessionSwitchEventArgs e)
        {
            try
            {
                if (e.Reason == SessionSwitchReason.SessionLock)
                {
                    // UpdateLockedRecord looks for this open row on unlock.
                    OccuranceLog.Instance.FindAddUpdateOccuranceSQlite("Windows Locked: Hibernation/Suspend", 0, 0, 0, 0, false);
                    ESSaverSingleton.WindowsL windowsKeyL = ESSaverSingleton.Instance.WindowsKeyL;
                    if (windowsKeyL == ESSaverSingleton.WindowsL.LockAndSwitchOffMonitor ||
                        windowsKeyL == ESSaverSingleton.WindowsL.LockAndSwitchOffMonitorAndHD)
                    {
                        form.energyscheme.TurnOffMonitor();
                    }
                }
                else if (e.Reason == SessionSwitchReason.SessionUnlock)
                {
                    OccuranceLog.Instance.UpdateLockedRecord();
                }
            }
            catch (Exception ex)
            {
                ErrorLogger.ErrorLogger logger = new ErrorLogger.ErrorLogger();
                logger.WriteToErrorLog(ex.Message, ex.StackTrace, "SessionChangeHandler");
            }
        }
    }
}
