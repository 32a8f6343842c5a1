/*
 * Exposes user32's FindWindow, which returns the handle of a matching top-level window, or zero.
 */
using System.Runtime.InteropServices;

namespace ESSaverBase
{
    /// <summary>
    /// Calls into user32.dll.
    /// </summary>
    public class Win32Api
    {
        [DllImport("user32.dll")]
        public static extern int FindWindow(string className, string windowName);
    }
}
