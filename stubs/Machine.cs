// Setup surface of the stand-ins, in place of the real world around a Windows PC: the devices Windows sees, the
// packages installed on the PC, the machine's identity and the Galaxy devices in MCF range. Tests and the example
// use it; the library does not.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Quavilor.Mcf;
using Windows.ApplicationModel;
using Windows.Devices.Enumeration;

namespace Quavilor.SecondScreen.Stubs
{
    public static class Machine
    {
        private static readonly List<DeviceInformation> devices = new List<DeviceInformation>();

        internal static readonly Dictionary<string, PackageVersion> Packages = new Dictionary<string, PackageVersion>();

        internal static event Action<DeviceInformation> DeviceAdded;
        internal static event Action<DeviceInformation, DeviceInformationUpdate> DeviceUpdated;
        internal static event Action<DeviceInformation, DeviceInformationUpdate> DeviceRemoved;

        static Machine()
        {
            Reset();
        }

        public static string SystemManufacturer { get; set; }
        public static string SystemProductName { get; set; }
        public static string SystemFamily { get; set; }
        public static string FriendlyName { get; set; }

        /// <summary>
        /// Whether the MCF runtime may scan in the background; when not, a scan fails.
        /// </summary>
        public static bool BackgroundAccessAllowed
        {
            get { return McfRuntime.BackgroundAccessAllowed; }
            set { McfRuntime.BackgroundAccessAllowed = value; }
        }

        /// <summary>
        /// No devices, no packages, background access allowed and the identity that this machine reports.
        /// </summary>
        public static void Reset()
        {
            lock (devices)
            {
                devices.Clear();
            }
            Packages.Clear();
            McfRuntime.Reset();
            // Reads the Linux sysfs DMI files. Where those files do not exist, as on Windows, the
            // manufacturer, product name and family are empty strings, whereas WinRT's
            // EasClientDeviceInformation reports the firmware's values.
            SystemManufacturer = ReadDmi("sys_vendor");
            SystemProductName = ReadDmi("product_name");
            SystemFamily = ReadDmi("product_family");
            FriendlyName = Environment.MachineName;
        }

        public static void AddDevice(string id, string name, DeviceInformationKind kind, Dictionary<string, object> properties = null)
        {
            DeviceInformation device = new DeviceInformation(id, name, kind, properties ?? new Dictionary<string, object>());
            lock (devices)
            {
                devices.Add(device);
            }
            DeviceAdded?.Invoke(device);
        }

        public static void RenameDevice(string id, string name)
        {
            DeviceInformation device = Find(id);
            device.Name = name;
            DeviceUpdated?.Invoke(device, new DeviceInformationUpdate(id, new Dictionary<string, object> { ["System.ItemNameDisplay"] = name }));
        }

        public static void RemoveDevice(string id)
        {
            DeviceInformation device = Find(id);
            lock (devices)
            {
                devices.Remove(device);
            }
            DeviceRemoved?.Invoke(device, new DeviceInformationUpdate(id, new Dictionary<string, object>()));
        }

        public static void InstallPackage(string packageFamilyName, ushort major, ushort minor, ushort build, ushort revision)
        {
            Packages[packageFamilyName] = new PackageVersion { Major = major, Minor = minor, Build = build, Revision = revision };
        }

        public static void AddMcfDevice(McfRemoteDevice device)
        {
            McfRuntime.Enter(device);
        }

        public static void RenameMcfDevice(string id, string name)
        {
            McfRuntime.Rename(id, name);
        }

        public static void RemoveMcfDevice(string id)
        {
            McfRuntime.Leave(id);
        }

        internal static List<DeviceInformation> FindAll(DeviceInformationKind kind)
        {
            lock (devices)
            {
                return devices.Where(x => x.Kind == kind).ToList();
            }
        }

        private static DeviceInformation Find(string id)
        {
            lock (devices)
            {
                return devices.First(x => x.Id == id);
            }
        }

        private static string ReadDmi(string name)
        {
            string path = Path.Combine("/sys/class/dmi/id", name);
            return File.Exists(path) ? File.ReadAllText(path).Trim() : string.Empty;
        }
    }
}
