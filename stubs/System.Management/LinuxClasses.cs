// STAND-IN for Windows' WMI providers: the WMI classes that QuickSleep queries, read from Linux's
// /proc and /sys at each query.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;

namespace System.Management
{
    internal static class LinuxClasses
    {
        /// <summary>
        /// Byte counts and time of each process's previous reading, for the per-second rates.
        /// </summary>
        private static readonly Dictionary<int, long[]> previousIO = new Dictionary<int, long[]>();

        public static List<ManagementObject> Read(string scope, string wmiClass)
        {
            // The wifi class lives in root\wmi, the others in root\CIMV2.
            string name = wmiClass.ToLowerInvariant();
            if (scope.Trim('\\').Equals(@"root\wmi", StringComparison.OrdinalIgnoreCase) != (name == "msndis_80211_receivedsignalstrength"))
            {
                throw new ManagementException("Invalid class");
            }
            switch (name)
            {
                case "msndis_80211_receivedsignalstrength": return WirelessSignals();
                case "win32_perfformatteddata_perfproc_process": return Processes();
                case "win32_processor": return Processors();
                case "win32_physicalmemory": return PhysicalMemory();
                case "win32_networkadapter": return NetworkAdapters(false);
                case "win32_networkadapterconfiguration": return NetworkAdapters(true);
                case "win32_videocontroller": return VideoControllers();
                case "win32_systemenclosure": return SystemEnclosures();
            }
            throw new ManagementException("Invalid class");
        }

        /// <summary>
        /// Windows' Win32_PerfFormattedData_PerfProc_Process also lists a _Total instance, but this
        /// stub gives only Idle and one row per process. Here IOOtherBytesPersec is always 0, and a
        /// process's first reading has read and write rates of 0, since no earlier counts exist
        /// yet.
        /// </summary>
        private static List<ManagementObject> Processes()
        {
            List<ManagementObject> result = new List<ManagementObject>();
            double uptime = double.Parse(File.ReadAllText("/proc/uptime").Split(' ')[0], Globalization.CultureInfo.InvariantCulture);
            ManagementObject idle = new ManagementObject();
            idle["IDProcess"] = 0u;
            idle["Name"] = "Idle";
            foreach (string counter in new[] { "IODataBytesPersec", "IOOtherBytesPersec", "IOReadBytesPersec", "IOWriteBytesPersec", "WorkingSetPrivate", "WorkingSet", "PageFileBytes" })
            {
                idle[counter] = 0ul;
            }
            idle["ElapsedTime"] = (ulong)uptime;
            idle["PriorityBase"] = 0u;
            result.Add(idle);

            long now = DateTime.UtcNow.Ticks;
            foreach (string folder in Directory.GetDirectories("/proc"))
            {
                int pid;
                if (!int.TryParse(Path.GetFileName(folder), out pid))
                {
                    continue;
                }
                try
                {
                    // The fields after the ')' that closes the command name, from field 3 (state) on.
                    string stat = File.ReadAllText(folder + "/stat");
                    string[] fields = stat.Substring(stat.LastIndexOf(')') + 2).Split(' ');
                    int nice = int.Parse(fields[16]);
                    int policy = fields.Length > 38 ? int.Parse(fields[38]) : 0;
                    Dictionary<string, long> status = ReadKeyValues(folder + "/status");
                    Dictionary<string, long> io = File.Exists(folder + "/io") ? ReadKeyValues(folder + "/io") : new Dictionary<string, long>();
                    long read = io.ContainsKey("rchar") ? io["rchar"] : 0;
                    long written = io.ContainsKey("wchar") ? io["wchar"] : 0;
                    double readRate = 0, writeRate = 0;
                    long[] previous;
                    if (previousIO.TryGetValue(pid, out previous) && now > previous[2])
                    {
                        double seconds = (now - previous[2]) / (double)TimeSpan.TicksPerSecond;
                        readRate = Math.Max(0, read - previous[0]) / seconds;
                        writeRate = Math.Max(0, written - previous[1]) / seconds;
                    }
                    previousIO[pid] = new[] { read, written, now };

                    ManagementObject process = new ManagementObject();
                    process["IDProcess"] = (uint)pid;
                    process["Name"] = File.ReadAllText(folder + "/comm").Trim();
                    process["IODataBytesPersec"] = (ulong)(readRate + writeRate);
                    process["IOOtherBytesPersec"] = 0ul;
                    process["IOReadBytesPersec"] = (ulong)readRate;
                    process["IOWriteBytesPersec"] = (ulong)writeRate;
                    process["WorkingSetPrivate"] = (ulong)(Value(status, "RssAnon") * 1024);
                    process["WorkingSet"] = (ulong)(Value(status, "VmRSS") * 1024);
                    process["PageFileBytes"] = (ulong)(Value(status, "VmData") * 1024);
                    // Start time is in clock ticks after boot, 100 a second on Linux.
                    process["ElapsedTime"] = (ulong)Math.Max(0, uptime - long.Parse(fields[19]) / 100.0);
                    // Windows' base priorities: 24 real time, 13 high, 8 normal, 4 idle.
                    process["PriorityBase"] = policy == 1 || policy == 2 ? 24u : nice < 0 ? 13u : nice > 0 ? 4u : 8u;
                    result.Add(process);
                }
                catch (IOException)
                {
                    // The process ended while it was read.
                }
                catch (UnauthorizedAccessException)
                {
                }
            }
            return result;
        }

        private static List<ManagementObject> Processors()
        {
            Dictionary<string, ManagementObject> packages = new Dictionary<string, ManagementObject>();
            foreach (string block in File.ReadAllText("/proc/cpuinfo").Split(new[] { "\n\n" }, StringSplitOptions.RemoveEmptyEntries))
            {
                Dictionary<string, string> cpu = new Dictionary<string, string>();
                foreach (string line in block.Split('\n'))
                {
                    int colon = line.IndexOf(':');
                    if (colon > 0) cpu[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Trim();
                }
                string id = cpu.ContainsKey("physical id") ? cpu["physical id"] : "0";
                ManagementObject package;
                if (!packages.TryGetValue(id, out package))
                {
                    package = new ManagementObject();
                    package["DeviceID"] = "CPU" + id;
                    package["Name"] = cpu.ContainsKey("model name") ? cpu["model name"] : string.Empty;
                    package["Manufacturer"] = cpu.ContainsKey("vendor_id") ? cpu["vendor_id"] : string.Empty;
                    package["NumberOfCores"] = cpu.ContainsKey("cpu cores") ? uint.Parse(cpu["cpu cores"]) : 1u;
                    package["NumberOfLogicalProcessors"] = 0u;
                    package["CurrentClockSpeed"] = cpu.ContainsKey("cpu MHz") ? (uint)double.Parse(cpu["cpu MHz"], Globalization.CultureInfo.InvariantCulture) : 0u;
                    packages[id] = package;
                }
                package["NumberOfLogicalProcessors"] = (uint)package["NumberOfLogicalProcessors"] + 1;
            }
            return packages.Values.ToList();
        }

        /// <summary>
        /// This stub gives a single object whose Capacity is the whole of MemTotal, unlike Windows,
        /// which gives one Win32_PhysicalMemory object for each memory module, each with its own
        /// capacity.
        /// </summary>
        private static List<ManagementObject> PhysicalMemory()
        {
            ManagementObject memory = new ManagementObject();
            memory["Name"] = "Physical Memory";
            memory["Tag"] = "Physical Memory 0";
            memory["Capacity"] = (ulong)(Value(ReadKeyValues("/proc/meminfo"), "MemTotal") * 1024);
            return new List<ManagementObject> { memory };
        }

        private static List<ManagementObject> NetworkAdapters(bool configuration)
        {
            List<ManagementObject> result = new List<ManagementObject>();
            NetworkInterface[] interfaces = NetworkInterface.GetAllNetworkInterfaces();
            for (int index = 0; index < interfaces.Length; index++)
            {
                NetworkInterface adapter = interfaces[index];
                ManagementObject item = new ManagementObject();
                item[configuration ? "Index" : "DeviceID"] = configuration ? (object)(uint)index : index.ToString();
                item[configuration ? "Description" : "Name"] = adapter.Name;
                item["MACAddress"] = string.Join(":", adapter.GetPhysicalAddress().GetAddressBytes().Select(b => b.ToString("X2")));
                if (configuration)
                {
                    string[] addresses = adapter.GetIPProperties().UnicastAddresses.Select(a => a.Address.ToString()).ToArray();
                    item["IPEnabled"] = addresses.Length > 0;
                    item["IPAddress"] = addresses;
                }
                else
                {
                    item["AdapterType"] = adapter.NetworkInterfaceType.ToString();
                    item["NetEnabled"] = adapter.OperationalStatus == OperationalStatus.Up;
                }
                result.Add(item);
            }
            return result;
        }

        /// <summary>
        /// Name here is the kernel driver name followed by the hexadecimal PCI vendor and device
        /// IDs, not the adapter's product name that Windows reports. Only DRM cards that have a
        /// device vendor file are listed.
        /// </summary>
        private static List<ManagementObject> VideoControllers()
        {
            List<ManagementObject> result = new List<ManagementObject>();
            if (!Directory.Exists("/sys/class/drm")) return result;
            foreach (string card in Directory.GetDirectories("/sys/class/drm", "card*"))
            {
                string device = card + "/device/";
                if (Path.GetFileName(card).Contains("-") || !File.Exists(device + "vendor")) continue;
                string driver = File.ReadAllText(device + "uevent").Split('\n')
                    .Where(l => l.StartsWith("DRIVER=")).Select(l => l.Substring(7)).FirstOrDefault() ?? "display";
                ManagementObject controller = new ManagementObject();
                controller["Name"] = string.Format("{0} ({1}:{2})", driver,
                    File.ReadAllText(device + "vendor").Trim().Substring(2), File.ReadAllText(device + "device").Trim().Substring(2));
                result.Add(controller);
            }
            return result;
        }

        /// <summary>
        /// When the DMI file is missing, this stub reports the single code 2, where Windows reads
        /// the chassis codes from SMBIOS itself.
        /// </summary>
        private static List<ManagementObject> SystemEnclosures()
        {
            // SMBIOS chassis type, the numbers Windows reports; 2 is Unknown.
            const string chassisFile = "/sys/class/dmi/id/chassis_type";
            ManagementObject enclosure = new ManagementObject();
            enclosure["ChassisTypes"] = new[] { File.Exists(chassisFile) ? ushort.Parse(File.ReadAllText(chassisFile).Trim()) : (ushort)2 };
            return new List<ManagementObject> { enclosure };
        }

        private static List<ManagementObject> WirelessSignals()
        {
            // /proc/net/wireless: two header lines, then "iface: status link level noise ...".
            List<ManagementObject> result = new List<ManagementObject>();
            if (!File.Exists("/proc/net/wireless")) return result;
            foreach (string line in File.ReadAllLines("/proc/net/wireless").Skip(2))
            {
                string[] parts = line.Split(new[] { ' ', ':' }, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length < 4) continue;
                ManagementObject signal = new ManagementObject();
                signal["InstanceName"] = parts[0];
                signal["Active"] = true;
                signal["Ndis80211ReceivedSignalStrength"] = (int)double.Parse(parts[3].TrimEnd('.'), Globalization.CultureInfo.InvariantCulture);
                result.Add(signal);
            }
            return result;
        }

        /// <summary>
        /// "Key: number [kB]" lines, as in /proc/meminfo, /proc/PID/status and /proc/PID/io.
        /// </summary>
        private static Dictionary<string, long> ReadKeyValues(string file)
        {
            Dictionary<string, long> values = new Dictionary<string, long>();
            foreach (string line in File.ReadAllLines(file))
            {
                int colon = line.IndexOf(':');
                long number;
                if (colon > 0 && long.TryParse(line.Substring(colon + 1).Trim().Split(' ')[0], out number))
                {
                    values[line.Substring(0, colon)] = number;
                }
            }
            return values;
        }

        private static long Value(Dictionary<string, long> values, string key)
        {
            long value;
            return values.TryGetValue(key, out value) ? value : 0;
        }
    }
}
