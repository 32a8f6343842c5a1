using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;

namespace ESSaverBase
{
    /// <summary>
    /// Container for application and it's state
    /// </summary>
    public class ActiveApplication
    {
        private readonly Process[] processes;
        public double NumberOfSuspendedSeconds;
        public string ApplicationName;
        public IntPtr Handle;
        public bool InCurrentList;
        public int Pid;
        public DateTime StartTime;
        public ApplicationStatus Status;
        public DateTime SuspendTime;
        public DateTime TimeOfLastFocus;

        /// <summary>
        /// Class constructor for the activeApplication
        /// </summary>
        /// <param name="applicationname">name of the active application</param>
        public ActiveApplication(string applicationname)
        {
            ApplicationName = applicationname;
            StartTime = DateTime.Now;
            TimeOfLastFocus = DateTime.Now;
            Status = ApplicationStatus.Active;
            Pid = 0;
            NumberOfSuspendedSeconds = 0;
            // This looks up processes by the given name. With no match, Pid stays 0 and Handle
            // stays IntPtr.Zero. With several matches, the Id and Handle of the last one are kept.
            processes = Process.GetProcessesByName(applicationname);

            foreach (Process p in processes)
            {
                Pid = p.Id;
                Handle = p.Handle;
                InCurrentList = true;
                Status = ApplicationStatus.Active;
            }
        }
    }

    /// <summary>
    /// Container class for all active applications
    /// </summary>
    public class ActiveApplications
    {
        private const int GWL_EXSTYLE = -20;
        private const int WS_EX_TOOLWINDOW = 0x00000080;
        private const int WS_EX_APPWINDOW = 0x00040000;
        private const int GW_OWNER = 4;

        /// <summary>
        /// This grows on every UpdateList pass and is never reset in this class; the tray form
        /// resets it when it has booked the savings.
        /// </summary>
        public int TotalSuspendedSeconds;
        public List<ActiveApplication> ApplicationList = new List<ActiveApplication>();

        public delegate int EnumWindowsProcDelegate(int hWnd, int lParam);

        [DllImport("user32")]
        private static extern int EnumWindows(EnumWindowsProcDelegate lpEnumFunc, int lParam);

        [DllImport("User32.Dll")]
        public static extern void GetWindowText(int h, StringBuilder s, int nMaxCount);

        [DllImport("user32", EntryPoint = "GetWindowLongA")]
        private static extern int GetWindowLongPtr(int hwnd, int nIndex);

        [DllImport("user32")]
        private static extern int GetParent(int hwnd);

        [DllImport("user32")]
        private static extern int GetWindow(int hwnd, int wCmd);

        [DllImport("user32")]
        private static extern int IsWindowVisible(int hwnd);

        [DllImport("user32")]
        private static extern int GetDesktopWindow();

        [DllImport("kernel32.dll")]
        private static extern IntPtr OpenThread(ThreadAccess dwDesiredAccess, bool bInheritHandle, uint dwThreadId);

        [DllImport("kernel32.dll")]
        private static extern uint SuspendThread(IntPtr hThread);

        [DllImport("kernel32.dll")]
        private static extern int ResumeThread(IntPtr hThread);

        [DllImport("kernel32.dll")]
        private static extern bool CloseHandle(IntPtr hObject);

        [DllImport("user32")]
        private static extern int GetWindowThreadProcessId(int hWnd, out int lpdwProcessId);

        /// <summary>
        /// Each application is evaluated for a change in focus
        /// </summary>
        /// <param name="activewindow">string containing the foreground active application name</param>
        public void UpdateList (string activewindow)
        {
            try
            {
                // EnumWindows calls EnumWindowsProc synchronously for each top-level window,
                // marking seen titles before the reset below drops unseen ones.
                EnumWindows (EnumWindowsProc, 0);
                ResetActiveApplications();

                if (ApplicationList.Count > 0)
                {
                    for (int i = 0; i < ApplicationList.Count; i++)
                    {
                        if (i <= ApplicationList.Count)
                        {
                            if (ApplicationList[i].ApplicationName == activewindow)
                            {
                                ResumeProcess (ApplicationList[i].Pid);
                                ApplicationList[i].Status = ApplicationStatus.Active;
                                ApplicationList[i].TimeOfLastFocus = DateTime.Now;
                                ApplicationList[i].NumberOfSuspendedSeconds = 0;
                            }
                            else
                            {
                                SuspendProcess (ApplicationList[i].Pid);
                                ApplicationList[i].Status = ApplicationStatus.Suspended;
                                var timeSpan = DateTime.Now - ApplicationList[i].TimeOfLastFocus;
                                // Only the seconds since the last pass are added: NumberOfSuspendedSeconds
                                // holds those already counted since the last focus, so an application
                                // unfocused for 10, 20 and 30 seconds at three passes adds 30.
                                TotalSuspendedSeconds += (int)timeSpan.TotalSeconds - (int)ApplicationList[i].NumberOfSuspendedSeconds;
                                ApplicationList[i].NumberOfSuspendedSeconds = (int)timeSpan.TotalSeconds;
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                ErrorLogger.ErrorLogger errorLogger = new ErrorLogger.ErrorLogger();
                errorLogger.WriteToErrorLog (exception.Message, exception.StackTrace, exception.InnerException + "Active Application: UpdateList");
            }
        }

        /// <summary>
        /// Call the user32.dll to determine whether a certain window is shown on the taskbar
        /// </summary>
        private static bool IsTaskbarWindow (int hWnd)
        {
            int exStyle = GetWindowLongPtr (hWnd, GWL_EXSTYLE);
            var parent = GetParent (hWnd);
            // A taskbar window is visible, unowned and top-level; the style checks below then
            // override that result.
            var isTaskBarWindow = IsWindowVisible (hWnd) != 0 && GetWindow (hWnd, GW_OWNER) == 0 && (parent == 0 || parent == GetDesktopWindow());

            if ((exStyle & WS_EX_TOOLWINDOW) == WS_EX_TOOLWINDOW)
            {
                isTaskBarWindow = false;
            }
            // This is checked after the tool-window test, so a window with both styles still
            // counts.
            if ((exStyle & WS_EX_APPWINDOW) == WS_EX_APPWINDOW)
            {
                isTaskBarWindow = true;
            }

            return isTaskBarWindow;
        }

        /// <summary>
        /// Callback for EnumWindows that adds taskbar windows to the application list
        /// </summary>
        public int EnumWindowsProc (int hWnd, int lParam)
        {
            if (IsTaskbarWindow (hWnd))
            {
                StringBuilder sb = new StringBuilder (1024);
                // Titles of up to 1023 characters fit in the buffer.
                GetWindowText (hWnd, sb, sb.Capacity);
                var text = sb.ToString();
                if (text.Length > 0)
                {   
                    bool found = false;                 
                    // Entries are keyed by window title. Windows that share a title share one
                    // entry, and a changed title makes a new entry.
                    for (int i = 0; i < ApplicationList.Count; i++)
                    {
                        if (ApplicationList[i].ApplicationName == text)
                        {
                            found = true;        
                            ApplicationList[i].InCurrentList = true;
                        }
                    }
                    if (!found)
                    {
                        var application = new ActiveApplication (text);
                        // A title that names no process is kept with the process of its window.
                        if (application.Pid == 0 && GetWindowThreadProcessId (hWnd, out application.Pid) != 0)
                        {
                            application.InCurrentList = true;
                        }
                        ApplicationList.Add (application);
                    }
                }            
            }
            // A non-zero return tells EnumWindows to continue.
            return 1;
        }

        /// <summary>
        /// Reset applications that are suddenly no longer active
        /// </summary>
        public void ResetActiveApplications()
        {
            for (int i = 0; i < ApplicationList.Count; i++)
            {
                if (!ApplicationList[i].InCurrentList)
                {
                    ApplicationList.Remove (ApplicationList[i]);
                    // Step back, because Remove shifts the next entry into position i.
                    i--;
                }
                else
                {
                    // The flag is cleared so the next enumeration must mark the entry again to
                    // keep it.
                    ApplicationList[i].InCurrentList = false;
                }
            }
        }

        /// <summary>
        /// Call the kernel.dll to suspend an active process
        /// </summary>
        public void SuspendProcess (int PID)
        {
            try
            {
                // Any failure, such as a PID with no running process, lands in the empty catch and
                // is not logged.
                Process p = Process.GetProcessById (PID);
                if (p.ProcessName == string.Empty) return;

                foreach (ProcessThread t in p.Threads)
                {
                    // The loop ends at the first thread that cannot be opened, and the threads
                    // before it stay suspended.
                    IntPtr pOpenThread = OpenThread (ThreadAccess.SUSPEND_RESUME, false, (uint)t.Id);

                    if (pOpenThread == IntPtr.Zero)
                    {
                        break;
                    }

                    // Each call raises the thread's suspend count by one. The thread runs again
                    // only after as many ResumeThread calls.
                    SuspendThread (pOpenThread);
                    CloseHandle (pOpenThread);
                }               
            }
            catch (Exception)
            {                
            }
        }

        /// <summary>
        /// Call the kernel.dll to let a suspended process run again
        /// </summary>
        public void ResumeProcess (int PID)
        {
            try
            {
                Process p = Process.GetProcessById (PID);
                foreach (ProcessThread t in p.Threads)
                {
                    IntPtr pOpenThread = OpenThread (ThreadAccess.SUSPEND_RESUME, false, (uint)t.Id);
                    if (pOpenThread == IntPtr.Zero)
                    {
                        break;
                    }
                    // ResumeThread returns the count before the call, so this lifts every suspend.
                    while (ResumeThread (pOpenThread) > 1)
                    {
                    }
                    CloseHandle (pOpenThread);
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
