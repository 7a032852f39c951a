// Stand-in for the MCF runtime, the Quavilor multi-device connectivity service on a Windows PC: it scans for the
// Galaxy devices in range (put there through Machine), advertises the PC, and carries JSON messages between the PC
// and the devices. Its events are raised on the calling thread.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Quavilor.Mcf
{
    public static class McfRuntime
    {
        private static readonly List<McfRemoteDevice> devicesInRange = new List<McfRemoteDevice>();
        private static bool isScanning;

        internal static bool IsAdvertising { get; private set; }
        internal static bool BackgroundAccessAllowed { get; set; }

        public static event Action<McfRemoteDevice> DeviceFound;
        public static event Action<McfRemoteDevice> DeviceChanged;
        public static event Action<McfRemoteDevice> DeviceLost;
        public static event Action<McfRemoteDevice, string> MessageReceived;

        /// <summary>
        /// Reports the devices in range, then their changes until StopScan.
        /// </summary>
        /// <exception cref="UnauthorizedAccessException">The app may not scan in the background.</exception>
        public static void StartScan()
        {
            if (!BackgroundAccessAllowed)
            {
                throw new UnauthorizedAccessException("Background access is denied: the background capability is not declared.");
            }

            isScanning = true;
            foreach (McfRemoteDevice device in Snapshot())
            {
                DeviceFound?.Invoke(device);
            }
        }

        public static void StopScan()
        {
            isScanning = false;
        }

        public static void StartAdvertising()
        {
            IsAdvertising = true;
        }

        public static void StopAdvertising()
        {
            IsAdvertising = false;
        }

        /// <summary>
        /// Hands a message to a device in range; a device out of range does not get it.
        /// </summary>
        public static Task SendAsync(string deviceId, string message)
        {
            Snapshot().FirstOrDefault(x => x.Id == deviceId)?.Receive(message);
            return Task.CompletedTask;
        }

        internal static void Deliver(McfRemoteDevice sender, string message)
        {
            MessageReceived?.Invoke(sender, message);
        }

        internal static void Reset()
        {
            lock (devicesInRange)
            {
                devicesInRange.Clear();
            }
            isScanning = false;
            IsAdvertising = false;
            BackgroundAccessAllowed = true;
        }

        internal static void Enter(McfRemoteDevice device)
        {
            lock (devicesInRange)
            {
                devicesInRange.Add(device);
            }
            if (isScanning)
            {
                DeviceFound?.Invoke(device);
            }
        }

        internal static void Rename(string id, string name)
        {
            McfRemoteDevice device = Snapshot().First(x => x.Id == id);
            device.Name = name;
            if (isScanning)
            {
                DeviceChanged?.Invoke(device);
            }
        }

        internal static void Leave(string id)
        {
            McfRemoteDevice device = Snapshot().First(x => x.Id == id);
            lock (devicesInRange)
            {
                devicesInRange.Remove(device);
            }
            if (isScanning)
            {
                DeviceLost?.Invoke(device);
            }
        }

        private static List<McfRemoteDevice> Snapshot()
        {
            lock (devicesInRange)
            {
                return devicesInRange.ToList();
            }
        }
    }
}
