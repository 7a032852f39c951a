/*
 * Reports facts about the local PC: a display name and the Bluetooth radio's LMP version. The name
 * comes from settings if already stored; otherwise it is built from manufacturer and model data
 * and saved back, so later calls return the stored value. On machines from the listed
 * manufacturer, the model comes from the product name on Arm64 or from a WMI query elsewhere, and
 * is combined with the account name through a localized template. The LMP version is read through
 * native Bluetooth and device-control calls using manually allocated buffers.
 */
using System;
using System.Text;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using System.Threading;
using Windows.ApplicationModel.Resources;
using Windows.Security.ExchangeActiveSyncProvisioning;
using Quavilor.SecondScreen.Diagnostics;
using Quavilor.SecondScreen.Settings;

namespace Quavilor.SecondScreen.Device
{
    public class LocalDeviceInformation
    {
        /// <summary>
        /// Either manufacturer string counts as a match in IsQuavilorComputer; the comparison is
        /// exact and case-sensitive.
        /// </summary>
        private const string QuavilorManufacturerName = "QUAVILOR ELECTRONICS CO., LTD.";
        private const string NewQuavilorManufacturerName = "Quavilor";

        /// <summary>
        /// Created once and shared by every method here for manufacturer, product and friendly-name
        /// data.
        /// </summary>
        private static EasClientDeviceInformation easClientDeviceInformation = new EasClientDeviceInformation();

        public static string GetLocalDeviceName()
        {
            Log.Write("(+)");
            string deviceName = SecondScreenSettings.LocalDeviceName;
            try
            {
                Log.Write("deviceName = " + Log.MaskString(deviceName));
                if (!String.IsNullOrEmpty(deviceName))
                {
                    return deviceName;
                }
                else
                {
                    if (IsQuavilorComputer())
                    {
                        if (RuntimeInformation.ProcessArchitecture == Architecture.Arm64)
                        {
                            deviceName = GetQualcommFriendlyName();
                        }
                        else
                        {
                            deviceName = GetIntelFriendlyName();
                        }
                    }
                    else
                    {
                        deviceName = GetDefaultFriendlyName();
                    }
                    // Only this success path stores the name; if an exception is caught below, the
                    // fallback name is returned but not saved, so the next call tries again.
                    SecondScreenSettings.LocalDeviceName = deviceName;
                    Log.Write("LocalDeviceName = " + Log.MaskString(deviceName));
                    return deviceName;
                }
            }
            catch(Exception exception)
            {
                Log.Write("Exception : " + exception.Message);
            }

            return GetDefaultFriendlyName();
        }

        private static string GetDefaultFriendlyName()
        {
            Log.Write("(+)");
            return easClientDeviceInformation.FriendlyName;
        }

        private static string GetQualcommFriendlyName()
        {
            Log.Write("(+)");
            if (String.IsNullOrEmpty(easClientDeviceInformation.SystemProductName))
            {
                return GetDefaultFriendlyName();
            }
            return GetPossessiveDeviceName(easClientDeviceInformation.SystemProductName);
        }

        private static string GetIntelFriendlyName()
        {
            Log.Write("(+)");
            string systemFamily = string.Empty;
            // The WMI query runs on its own thread so it can be abandoned: Join waits at most five
            // seconds, after which the method goes on and the thread keeps running.
            Thread thread = new Thread(() =>
            {
                using (var searcher = new ManagementObjectSearcher(new SelectQuery("Win32_ComputerSystem")))
                {
                    ManagementObjectCollection collection = searcher.Get();
                    if (collection != null)
                    {
                        foreach (var system in collection)
                        {
                            // Only the first Win32_ComputerSystem instance is read; a null
                            // property value leaves the family null, which the empty check below
                            // handles like a timeout.
                            systemFamily = system.Properties["SystemFamily"].Value?.ToString();
                            break;
                        }
                    }
                }
            });
            thread.Start();
            thread.Join(TimeSpan.FromSeconds(5));

            if (string.IsNullOrEmpty(systemFamily))
            {
                return GetDefaultFriendlyName();
            }

            // A family containing "Series" falls back to the default name unless it also contains
            // "Desktop"; e.g. "X Series" falls back while "Desktop Series" is used.
            if (systemFamily.Contains("Series") && !systemFamily.Contains("Desktop"))
            {
                return GetDefaultFriendlyName();
            }

            return GetPossessiveDeviceName(systemFamily);
        }

        public static bool IsQuavilorComputer()
        {
            Log.Write("(+)");
            if ((easClientDeviceInformation.SystemManufacturer == QuavilorManufacturerName) ||
                (easClientDeviceInformation.SystemManufacturer == NewQuavilorManufacturerName))
            {
                return true;
            }

            return false;
        }

        private static string GetPossessiveDeviceName(string friendlyModelName)
        {
            Log.Write("(+)");
            string accountName = SecondScreenSettings.QuavilorAccountName;
            if (String.IsNullOrEmpty(accountName))
            {
                return friendlyModelName;
            }

            // With no account name the model name is returned as is; otherwise "Galaxy " is
            // removed from the model, and both values fill the %1$s and %2$s placeholders of the
            // resource string.
            friendlyModelName = friendlyModelName.Replace("Galaxy ", "");
            return ResourceLoader.GetForViewIndependentUse().GetString("DREAM_P1SSS_P2SS")
                .Replace("%1$s", accountName)
                .Replace("%2$s", friendlyModelName);
        }

        /// <summary>
        /// Managed layout of a native Bluetooth radio record; the name is marshaled inline as a
        /// fixed buffer of BTH_MAX_NAME_SIZE characters.
        /// </summary>
        public struct BLUETOOTH_RADIO_INFO
        {
            public int dwSize;
            public ulong address;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = BTH_MAX_NAME_SIZE)]
            public string szName;
            public uint ulClassofDevice;
            public ushort lmpSubversion;
            public ushort manufacturer;
        }

        /// <summary>
        /// Packed to one byte so field offsets match the native structure read back after
        /// DeviceIoControl; lmpVersion is the value this class reports.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct BTH_RADIO_INFO
        {
            public ulong lmpSupportedFeatures;
            public ushort mfg;
            public ushort lmpSubversion;
            public byte lmpVersion;
        }

        public struct BTH_DEVICE_INFO
        {
            public uint flags;
            public ulong address;
            public uint classOfDevice;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = BTH_MAX_NAME_SIZE)]
            public string name;
        }

        /// <summary>
        /// Output record of the local-info control request; its size sets the output buffer length,
        /// and it nests the device and radio records in order.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct BTH_LOCAL_RADIO_INFO
        {
            public BTH_DEVICE_INFO localInfo;
            public uint flags;
            public ushort hciRevision;
            public byte hciVersion;
            public BTH_RADIO_INFO radioInfo;
        }

        /// <summary>
        /// Only the size field is set; the native search call expects it to hold the structure
        /// size.
        /// </summary>
        public struct BLUETOOTH_FIND_RADIO_PARAMS
        {
            public Int32 dwSize;
        }

        public const int BTH_MAX_NAME_SIZE = 248;

        /// <summary>
        /// Control code sent to the radio handle to fill a BTH_LOCAL_RADIO_INFO.
        /// </summary>
        private const int IOCTL_BTH_GET_LOCAL_INFO = 0x410000;

        /// <summary>
        /// Returns 0 when no radio is found or the control request fails. Each AllocHGlobal buffer
        /// is freed here, and the radio handle is closed before the search handle is released.
        /// </summary>
        public static int GetLocalBluetoothLmpVersion()
        {
            Log.Write("(+)");
            IntPtr radioHandle = IntPtr.Zero;

            ushort lmp_version = 0;

            // First find the first radio in the system
            var radio_params = new BLUETOOTH_FIND_RADIO_PARAMS();
            radio_params.dwSize = Marshal.SizeOf(radio_params);
            IntPtr radio_params_buffer = Marshal.AllocHGlobal(Marshal.SizeOf(radio_params));
            Marshal.StructureToPtr(radio_params, radio_params_buffer, false);

            IntPtr hFind = BluetoothFindFirstRadio(radio_params_buffer, ref radioHandle);

            if (hFind != IntPtr.Zero)
            {
                var local_info = new BTH_LOCAL_RADIO_INFO();
                IntPtr output_buffer = Marshal.AllocHGlobal(Marshal.SizeOf(local_info));
                // The zeroed structure is copied in first so the buffer holds defined contents
                // before the native call writes to it.
                Marshal.StructureToPtr(local_info, output_buffer, false);

                int bytesReturned = 0;
                bool success = DeviceIoControl(radioHandle,
                                               IOCTL_BTH_GET_LOCAL_INFO,
                                               IntPtr.Zero,
                                               0,
                                               output_buffer,
                                               Marshal.SizeOf(local_info),
                                               out bytesReturned,
                                               IntPtr.Zero);

                if (success)
                {
                    local_info = (BTH_LOCAL_RADIO_INFO)Marshal.PtrToStructure(output_buffer,
                                                            typeof(BTH_LOCAL_RADIO_INFO));
                    lmp_version = local_info.radioInfo.lmpVersion;
                    Log.Write("lmpVersion = " + lmp_version);
                }

                if (output_buffer != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(output_buffer);
                }

                CloseHandle(radioHandle);
                BluetoothFindRadioClose(hFind);
            }

            if (radio_params_buffer != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(radio_params_buffer);
            }

            return lmp_version;
        }

        // Local radio functions

        [DllImport("kernel32.dll")]
        private static extern bool DeviceIoControl(IntPtr hDevice, int dwIoControlCode,
           IntPtr lpInBuffer, Int32 nInBufferSize, IntPtr lpOutBuffer, int nOutBufferSize,
           out int lpBytesReturned, IntPtr lpOverlapped);

        [DllImport("Bthprops.cpl")]
        private static extern IntPtr BluetoothFindFirstRadio(IntPtr pbtfrp, ref IntPtr phRadio);

        [DllImport("Bthprops.cpl")]
        private static extern bool BluetoothFindRadioClose(IntPtr hFind);

        [DllImport("kernel32.dll")]
        private static extern int CloseHandle(IntPtr hObject);
    }
}
