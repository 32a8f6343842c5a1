using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Threading;
using System.Data;
using ErrorLogger;
using ESSaverProcess;

namespace ESSaverBase
{
    /// <summary>
    /// UsbHandler class that handles the USB devices
    /// </summary>
    public class UsbHandler
    {
        public double CurrentWattUsage;
        public double TotalkWhUsage;
        private readonly string strCulture = RegistryReader.GetStringRegistryValue("CONFIGURATION", "Language", "en-US");
        public List<string> DeviceList = new List<string>();
        private DataSet dataSetUsb;

        public ESSaverSingleton essaverIniFile = ESSaverSingleton.Instance;
        private uint deviceCount = 0;
        private string deviceName;

        // Constants for device information
        private const int RIM_TYPEMOUSE = 0;
        private const int RIM_TYPEKEYBOARD = 1;
        private const int RIM_TYPEHID = 2;
        private const int RIM_TYPEHD = 3;
        private const int RIM_TYPEPHONE = 4;
        private const int RIM_PRINTER = 5;
        private const int RIM_OTHER = 6;
        private const int RIDI_DEVICENAME = 0x20000007;

        /// <summary>
        /// This is passed as cbSize to both raw input calls and is used as the stride between list
        /// entries, so it must equal the native entry size.
        /// </summary>
        private readonly int dwSize = Marshal.SizeOf(typeof(RAWINPUTDEVICELIST));

        /// <summary>
        /// The UsbHandler constructor
        /// </summary>
        public UsbHandler()
        {
            // This changes the culture of the constructing thread, which affects all later
            // formatting on it.
            Thread.CurrentThread.CurrentCulture = new CultureInfo(strCulture);
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(strCulture); 
        }

        /// <summary>
        /// Get the type of the USB device (Keyboard or.. )
        /// </summary>
        /// <param name="device">a number representing the current device type</param>
        /// <returns>a string value with the device name</returns>
        private string GetDeviceType(uint device)
        {
            string ret;              
            // Any type value outside 0 to 6 maps to "UNKNOWN".
            switch(device)
            {
                case RIM_TYPEMOUSE:
                    ret = "MOUSE";
                    break;
                case RIM_TYPEKEYBOARD:
                    ret = "KEYBOARD";
                    break;
                case RIM_TYPEHID:
                    ret = "HID";
                    break;
                case RIM_TYPEHD:
                    ret = "HD";
                    break;
                case RIM_TYPEPHONE:
                    ret="PHONE";
                    break;
                case RIM_PRINTER:
                    ret = "PRINTER";
                    break;
                case RIM_OTHER:
                    ret = "OTHER";
                    break;
                default:
                    ret ="UNKNOWN";
                    break;
            }        
            return ret;
        }

        /// <summary>
        /// Get the USB device from the registry
        /// </summary>
        /// <param name="item">the device id of the USB device</param>
        /// <returns>description of the USB device</returns>
        private string ReadReg(string item)
        {
            // This expects a device path with a four-character prefix and at least three
            // '#'-separated parts. For example, "\\?\HID#A#B#{x}" opens Enum\HID\A\B. Fewer parts
            // throw IndexOutOfRangeException.
            item = item.Substring(4);
            string[] arrayItem = item.Split('#');
            string p1 = arrayItem[0];
            string p2 = arrayItem[1];
            string p3 = arrayItem[2];
            Microsoft.Win32.RegistryKey registry = Microsoft.Win32.Registry.LocalMachine;
            string path = string.Format(@"System\CurrentControlSet\Enum\{0}\{1}\{2}", p1, p2, p3);
            registry = registry.OpenSubKey(path, false);
            // GetValue returns null when DeviceDesc is absent. A missing key leaves registry null,
            // and then this line throws.
            string itemValue = (string) registry.GetValue("DeviceDesc");
            registry.Close();
            return itemValue;
        }

        /// <summary>
        /// P/Invoke call in user32.dll to get how many USB devices are currently attached
        /// </summary>
        public void getNumOfDevices()
        {   
            // start with a fresh list         
            DeviceList.Clear();
            // With a null buffer, the call only writes the device count. A non-zero return ends in
            // ApplicationException.
            if( GetRawInputDeviceList(IntPtr.Zero,ref deviceCount,(uint) dwSize) == 0 )
            {
                // Allocate the memory to retrieve the array of RAWINPUTDEVICELIST structures.
                IntPtr pRawInputDeviceList = Marshal.AllocHGlobal( (int)(dwSize * deviceCount) );
                // fill the RawInputDeviceList Array.
                GetRawInputDeviceList(pRawInputDeviceList,ref deviceCount,(uint) dwSize);
                // deviceCount may have been updated by the filling call. Entry i sits dwSize * i
                // bytes into the buffer; for example, entry 2 is at 16 bytes when dwSize is 8.
                for (int i=0; i<deviceCount; i++)
                {
                    uint pcbSize = 0;
                    deviceName=string.Empty;
                    DeviceInfo deviceData;
                    RAWINPUTDEVICELIST rid = (RAWINPUTDEVICELIST) (Marshal.PtrToStructure(
                        new IntPtr(pRawInputDeviceList.ToInt64() + (dwSize * i)), typeof(RAWINPUTDEVICELIST)));
                    // A first call with no buffer only reports the size of the name. Devices that
                    // report zero are skipped and add no list entry.
                    GetRawInputDeviceInfo(rid.hDevice,RIDI_DEVICENAME,IntPtr.Zero,ref pcbSize);
                    if( pcbSize > 0 )
                    {
                        IntPtr pData = Marshal.AllocHGlobal((int)pcbSize);
                        GetRawInputDeviceInfo(rid.hDevice,RIDI_DEVICENAME,pData,ref pcbSize);
                        // The name is read as an ANSI string, since the import declares no
                        // character set.
                        deviceName =  Marshal.PtrToStringAnsi(pData);                        
                        deviceData = new DeviceInfo();
                        deviceData.deviceName =  Marshal.PtrToStringAnsi(pData);
                        deviceData.deviceHandle=rid.hDevice;
                        deviceData.deviceType=GetDeviceType(rid.dwType);
                        // Exceptions from the registry lookup are not caught here; they reach the
                        // caller of getNumOfDevices.
                        string itemvalue = ReadReg(deviceName);
                        deviceData.deviceName = itemvalue;
                        // The entry format is "index|description|type", for example "2|HID
                        // Keyboard Device|KEYBOARD". The index is the raw list position, so
                        // skipped devices leave gaps.
                        DeviceList.Add(i + "|" + deviceData.deviceName + "|" + deviceData.deviceType);
                        deviceData.outputDeviceInfo();
                        Marshal.FreeHGlobal(pData);
                    }
                }
                Marshal.FreeHGlobal(pRawInputDeviceList);
                return;
            }
            else
                throw(new System.ApplicationException("Error! Unable to allocate device list buffer."));
        }

        /// <summary>
        /// Save the current trace to XML file
        /// </summary>
        public void SaveXML()
        {
            // One row per DeviceList entry "index|description|type".
            dataSetUsb = new DataSet("UsbDevices");
            DataTable devices = dataSetUsb.Tables.Add("Device");
            devices.Columns.Add("Index");
            devices.Columns.Add("Description");
            devices.Columns.Add("Type");
            foreach (string device in DeviceList)
            {
                devices.Rows.Add(device.Split('|'));
            }
            dataSetUsb.WriteXml(essaverIniFile.USBXMLFile);
        }

        #region dll imports
        // Methods to P/Invoke the user32.dll
        [DllImport("user32.dll")]
        public static extern uint GetRawInputDeviceList(IntPtr pRawInputDeviceList, ref uint puiNumDevices, uint cbSize); 
        [DllImport("user32.dll")]
        public static extern uint GetRawInputDeviceInfo(IntPtr hDevice, uint uiCommand, 
            IntPtr pData, ref uint pcbSize);
        #endregion

        #region structures
        //Definitions for USB devices. Internal struct so that no code outside this class can use this.
        /// <summary>
        /// HID device information
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct RID_DEVICE_INFO_HID {
            [MarshalAs(UnmanagedType.U4)]
            public int dwVendorId;
            [MarshalAs(UnmanagedType.U4)]
            public int dwProductId;
            [MarshalAs(UnmanagedType.U4)]
            public int dwVersionNumber;
            [MarshalAs(UnmanagedType.U2)]
            public ushort usUsagePage;
            [MarshalAs(UnmanagedType.U2)]
            public ushort usUsage;

        }

        /// <summary>
        /// Raw input device registration
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct RAWINPUTDEVICE {
            [MarshalAs(UnmanagedType.U2)]
            public ushort usUsagePage;
            [MarshalAs(UnmanagedType.U2)]
            public ushort usUsage;
            [MarshalAs(UnmanagedType.U4)]
            public int dwFlags;
            public IntPtr hwndTarget;
        }

        /// <summary>
        /// Entry of the raw input device list
        /// </summary>
        public struct RAWINPUTDEVICELIST {
            /// <summary>
            /// Field order and types follow the native RAWINPUTDEVICELIST: a handle, then the type.
            /// </summary>
            public IntPtr hDevice;
            public uint dwType;
        }

        #endregion

        /// <summary>
        /// Class holding the device information
        /// </summary>
        public class DeviceInfo
        {
            public string Name;
            public IntPtr deviceHandle;
            public string deviceName;
            public string deviceType;

            /// <summary>
            /// Output the device info (currently does nothing)
            /// </summary>
            public void outputDeviceInfo()
            {
            }
        }

        /// <summary>
        /// These numbers do not match the RIM_ constants. For example, Keyboard is 0 here but
        /// RIM_TYPEKEYBOARD is 1, so values must not be cast from one to the other.
        /// </summary>
        public enum DeviceType
        {
            Keyboard = 0,
            Mouse=1,
            OEM=2,
            HD=3,
            Phone=4
        }
    }
}
