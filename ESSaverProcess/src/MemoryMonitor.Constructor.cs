/*
 * Gives the partial MemoryMonitor class a public parameterless constructor with an empty body.
 */
using System.Management;
using System.Windows.Forms;
using System.Xml.Serialization;
using Microsoft.Win32;
using System.Timers;
using ErrorLogger;
using System.Net.Sockets;
using System.Data.SQLite;


namespace ESSaverProcess
{
    partial class MemoryMonitor
    {
        public MemoryMonitor()
        {
        }
    }
}
