/*
 * Turns MCF discovery results into second-screen device events, letting through only tablets and
 * phones that pass a model and installed-package check. A found device takes one of two routes.
 * Models matching the tablet list, or with no model name, go through a OneUI check based on the
 * smart mirroring package version. All others must report the second screen package. Per-device
 * results are kept in GalaxyTabDevices, which starts from SecondScreenSettings and is written back
 * after each change, so a known device skips the request round trip. Removed and Updated are
 * raised only for devices stored as OneUI 5 or higher.
 */
using Quavilor.SecondScreen.MCF;
using Quavilor.SecondScreen.MCF.Message;
using Quavilor.SecondScreen.Settings;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Windows.Foundation;

namespace Quavilor.SecondScreen.Device.Mcf
{
    public class McfDeviceWatcher : ISecondScreenDeviceWatcher
    {
        public event TypedEventHandler<ISecondScreenDeviceWatcher, SecondScreenDevice> Added;
        public event TypedEventHandler<ISecondScreenDeviceWatcher, SecondScreenDeviceUpdate> Updated;
        public event TypedEventHandler<ISecondScreenDeviceWatcher, SecondScreenDeviceUpdate> Removed;
        public event TypedEventHandler<ISecondScreenDeviceWatcher, SecondScreenDeviceResult> Stopped;
        public event TypedEventHandler<ISecondScreenDeviceWatcher, SecondScreenDeviceResult> EnumerationCompleted;

        /// <summary>
        /// A device whose smart mirroring package version is below this value is not added and its
        /// stored entry is left as it was.
        /// </summary>
        private const long OneUI5SecondScreenMinimumVersion = 821900000;

        /// <summary>
        /// A model name containing any of these substrings sends the device down the tablet route
        /// in Current_DeviceFound.
        /// </summary>
        private readonly List<string> SupportedTabletModelFilter = new List<string>
        {
            "T87",
            "T97",
            "T73",
            "X70",
            "X80",
            "X90",
            "T63",
            "X71",
            "X81",
            "X91",
            "X51",
            "X61",
            "X30",
            "X82",
            "X92",
            "X35",
            "X52",
            "X62",
            "X40",
        };

        /// <summary>
        /// A subset of the tablet list. Only these models must prove their version through the
        /// smart mirroring package; other tablets in the list are stored as OneUI 5 or higher and
        /// added without a request.
        /// </summary>
        private readonly List<string> NotHigherThanOneUI5ModelFilter = new List<string>
        {
            "T87",
            "T97",
            "T73",
            "X70",
            "X80",
            "X90",
            "T63",
        };

        public static ISecondScreenDeviceWatcher CreateWatcher()
        {
            return new McfDeviceWatcher();
        }

        /// <summary>
        /// Read from settings when the watcher is created. UpdateGalaxyTabDevices changes this list
        /// and assigns it back to settings after every change.
        /// </summary>
        public List<GalaxyTabDevice> GalaxyTabDevices { get; private set; } = SecondScreenSettings.GalaxyTabDevices;

        public void Start()
        {
            Diagnostics.Log.Write();

            // Locking on the instance keeps Start and Stop from interleaving their subscription
            // changes. Removing before adding leaves one subscription per handler across repeated
            // Start calls.
            lock (this)
            {
                McfManager.Current.DeviceFound -= Current_DeviceFound;
                McfManager.Current.DeviceFound += Current_DeviceFound;
                McfManager.Current.DeviceDisappeared -= Current_DeviceDisappeared;
                McfManager.Current.DeviceDisappeared += Current_DeviceDisappeared;
                McfManager.Current.DeviceUpdated -= Current_DeviceUpdated;
                McfManager.Current.DeviceUpdated += Current_DeviceUpdated;
                McfManager.Current.BackgroundPermissionErrorOccurred -= Current_BackgroundPermissionErrorOccurred;
                McfManager.Current.BackgroundPermissionErrorOccurred += Current_BackgroundPermissionErrorOccurred;

                McfManager.Current.StartDiscovery();
            }
        }

        private void Current_BackgroundPermissionErrorOccurred(object sender, EventArgs e)
        {
            Diagnostics.Log.Write();

            // Reported through EnumerationCompleted with a result code rather than Stopped;
            // discovery keeps running.
            EnumerationCompleted?.Invoke(this, SecondScreenDeviceResult.BackgroundPermissionDenied);
        }

        public void Stop()
        {
            Diagnostics.Log.Write();

            lock (this)
            {
                // The response handlers are subscribed lazily by the two send methods, so Stop
                // removes them as well.
                McfManager.Current.CheckPackageResponseReceived -= Current_CheckPackageResponseReceived;
                McfManager.Current.CheckPackageResponseReceived -= SecondScreenPackage_CheckPackageResponseReceived;

                McfManager.Current.DeviceFound -= Current_DeviceFound;
                McfManager.Current.DeviceDisappeared -= Current_DeviceDisappeared;
                McfManager.Current.DeviceUpdated -= Current_DeviceUpdated;
                McfManager.Current.BackgroundPermissionErrorOccurred -= Current_BackgroundPermissionErrorOccurred;

                McfManager.Current.StopDiscovery();
            }
        }

        /// <summary>
        /// async void, so the manager does not wait for it. When a request is sent, the device is
        /// added later by the response handler, not here.
        /// </summary>
        private async void Current_DeviceFound(object sender, McfDevice mcfDevice)
        {
            Diagnostics.Log.Write();

            if (IsSupportedDeviceType(mcfDevice) == false)
            {
                return;
            }

            if (IsPreviousSupportedModel(mcfDevice))
            {
                OnPreviousTabletAdded(mcfDevice);
                return;
            }

            if (HasDeviceInfo(mcfDevice) == false)
            {
                // this process will check the second screen package and update the device info.
                await SendCheckSecondScreenPackage(mcfDevice.DeviceId);
                return;
            }

            // A known device stored without the package is dropped with no new request, so a
            // stored false is never rechecked on this route.
            if (HasSecondScreenPackage(mcfDevice) == false)
            {
                return;
            }

            OnAdded(mcfDevice);
        }

        private async void OnPreviousTabletAdded(McfDevice mcfDevice)
        {
            // Tablets outside the narrower list are stored as OneUI 5 or higher so that their
            // later disappear and update events pass IsOneUI5OrHigher.
            if (IsOneUIVersionCheckRequired(mcfDevice) == false)
            {
                UpdateGalaxyTabDevices(new GalaxyTabDevice(mcfDevice.DeviceId) { IsOneUI5OrHigher = true });
                OnAdded(mcfDevice);
                return;
            }

            if (HasDeviceInfo(mcfDevice) == false)
            {
                // no device info yet. this process will check the smart view package and update the device info.
                await SendCheckSmartViewPackage(mcfDevice.DeviceId);
                return;
            }

            if (IsOneUI5OrHigher(mcfDevice) == false)
            {
                // when device info is existed and one ui is lower than 5.
                await SendCheckSmartViewPackage(mcfDevice.DeviceId);
                return;
            }

            // when device info is existed and one ui is 5 or higher.
            OnAdded(mcfDevice);
        }

        private void OnPhoneAdded(McfDevice mcfDevice)
        {
            OnAdded(mcfDevice);
        }

        private void OnAdded(McfDevice mcfDevice)
        {
            // Every accepting route ends here, raising the device with its MCF id, display name
            // and connection type Mcf.
            Added?.Invoke(this, new SecondScreenDevice(mcfDevice.DeviceId, mcfDevice.DisplayName, SecondScreenConnectionType.Mcf));
        }

        private void Current_DeviceDisappeared(object sender, McfDevice mcfDevice)
        {
            Diagnostics.Log.Write();

            // Devices not stored with IsOneUI5OrHigher, including those never checked, raise no
            // Removed event.
            if (IsOneUI5OrHigher(mcfDevice) == false)
            {
                return;
            }

            Removed?.Invoke(this, new SecondScreenDeviceUpdate(mcfDevice.DeviceId, mcfDevice.DisplayName, SecondScreenConnectionType.Mcf));
        }

        private void Current_DeviceUpdated(object sender, McfDevice mcfDevice)
        {
            // Same gate as for Removed: unknown or below-OneUI-5 devices raise no Updated event.
            if (IsOneUI5OrHigher(mcfDevice) == false)
            {
                return;
            }

            Updated?.Invoke(this, new SecondScreenDeviceUpdate(mcfDevice.DeviceId, mcfDevice.DisplayName, SecondScreenConnectionType.Mcf));
        }

        private bool IsSupportedDeviceType(McfDevice mcfDevice)
        {
            Diagnostics.Log.Write("DeviceType = " + mcfDevice.DeviceType.ToString());
            // Any other device type takes no route and is never reported.
            return mcfDevice.DeviceType == McfDeviceType.Tablet || mcfDevice.DeviceType == McfDeviceType.Phone;
        }

        private bool IsPreviousSupportedModel(McfDevice mcfDevice)
        {
            Diagnostics.Log.Write();

            if (mcfDevice == null)
            {
                return false;
            }

            Diagnostics.Log.Write("ModelName = " + mcfDevice.ModelName);
            // A missing or empty model name counts as a supported tablet and takes the tablet
            // route.
            if (string.IsNullOrEmpty(mcfDevice.ModelName))
            {
                return true;
            }

            // Case-sensitive substring match: any model name containing "X70" anywhere matches.
            if (SupportedTabletModelFilter.Any(x => mcfDevice.ModelName.Contains(x)))
            {
                return true;
            }

            return false;
        }

        private bool HasDeviceInfo(McfDevice mcfDevice)
        {
            // True as soon as any stored entry has this id, whatever its flags say.
            return GalaxyTabDevices.Any(x => x.DeviceId == mcfDevice.DeviceId);
        }

        private bool IsOneUI5OrHigher(McfDevice mcfDevice)
        {
            var device = GalaxyTabDevices.FirstOrDefault(x => x.DeviceId == mcfDevice.DeviceId);
            if (device == null)
            {
                return false;
            }

            return device.IsOneUI5OrHigher;
        }

        private bool HasSecondScreenPackage(McfDevice mcfDevice)
        {
            var device = GalaxyTabDevices.FirstOrDefault(x => x.DeviceId == mcfDevice.DeviceId);
            if (device == null)
            {
                return false;
            }

            Diagnostics.Log.Write("HasSecondScreenPackage = " + device.HasSecondScreenPackage.ToString());
            return device.HasSecondScreenPackage;
        }

        private bool IsOneUIVersionCheckRequired(McfDevice mcfDevice)
        {
            // The same substring match as IsPreviousSupportedModel, against the shorter list.
            var required = NotHigherThanOneUI5ModelFilter.Any(x => mcfDevice.ModelName.Contains(x));

            Diagnostics.Log.Write("isOneUIVersionCheckRequired = " + required.ToString());
            return required;
        }

        private async Task SendCheckSmartViewPackage(string id)
        {
            Diagnostics.Log.Write();

            // Swapping rather than only adding keeps one subscription however many devices are
            // checked; it stays until Stop.
            McfManager.Current.CheckPackageResponseReceived -= Current_CheckPackageResponseReceived;
            McfManager.Current.CheckPackageResponseReceived += Current_CheckPackageResponseReceived;

            // Only sends the request; the answer arrives through CheckPackageResponseReceived from
            // whichever device replies.
            await McfManager.Current.SendSimpleMessage(id, new CheckPackageRequest("com.quavilor.android.smartmirroring"));
        }

        private void Current_CheckPackageResponseReceived(object sender, CheckPackageResponseReceivedEventArgs message)
        {
            Diagnostics.Log.Write();

            if (message == null)
            {
                return;
            }

            var mcfDevice = message.Device;
            var packageResponse = message.PackageResponse;
            if (mcfDevice == null || packageResponse == null)
            {
                return;
            }

            // Responses for the second screen package arrive on the same event and are left to the
            // other handler.
            if (packageResponse.Package != "com.quavilor.android.smartmirroring")
            {
                return;
            }

            // A version that is too low leaves the stored entry untouched, so the device is asked
            // again each time it is found.
            if (packageResponse.Version < OneUI5SecondScreenMinimumVersion)
            {
                return;
            }

            // Replaces the whole stored entry for this id instead of setting one flag on it.
            UpdateGalaxyTabDevices(new GalaxyTabDevice(mcfDevice.DeviceId) { IsOneUI5OrHigher = true });

            OnAdded(message.Device);
        }

        private async Task SendCheckSecondScreenPackage(string id)
        {
            Diagnostics.Log.Write();

            McfManager.Current.CheckPackageResponseReceived -= SecondScreenPackage_CheckPackageResponseReceived;
            McfManager.Current.CheckPackageResponseReceived += SecondScreenPackage_CheckPackageResponseReceived;

            await McfManager.Current.SendSimpleMessage(id, new CheckPackageRequest("com.quavilor.android.secondscreen"));
        }

        private void SecondScreenPackage_CheckPackageResponseReceived(object sender, CheckPackageResponseReceivedEventArgs message)
        {
            Diagnostics.Log.Write();

            if (message == null)
            {
                return;
            }

            var mcfDevice = message.Device;
            var packageResponse = message.PackageResponse;
            if (mcfDevice == null || packageResponse == null)
            {
                return;
            }

            if (packageResponse.Package != "com.quavilor.android.secondscreen")
            {
                return;
            }

            var hasSecondScreen = false;
            // Any version above zero counts as installed; for example, 0 stores false and raises
            // nothing.
            if (packageResponse.Version > 0)
            {
                hasSecondScreen = true;
            }

            // Stored even when false, so later finds of this device stop at HasSecondScreenPackage
            // without asking again. IsOneUI5OrHigher is set true so Removed and Updated pass for
            // it.
            UpdateGalaxyTabDevices(new GalaxyTabDevice(mcfDevice.DeviceId) { HasSecondScreenPackage = hasSecondScreen, IsOneUI5OrHigher = true });

            if (hasSecondScreen == false)
            {
                return;
            }

            OnAdded(message.Device);
        }

        /// <summary>
        /// Replaces by id: removes any entry with the same DeviceId, appends the new one, then
        /// assigns the list back to settings. A null argument changes nothing.
        /// </summary>
        private void UpdateGalaxyTabDevices(GalaxyTabDevice device)
        {
            Diagnostics.Log.Write();

            if (device == null)
            {
                return;
            }

            Diagnostics.Log.Write($"IsOneUI5OrHigher = {device.IsOneUI5OrHigher}, HasSecondScreenPackage = {device.HasSecondScreenPackage}");
            var browseDevice = GalaxyTabDevices.FirstOrDefault(x => x.DeviceId == device.DeviceId);
            if (browseDevice == null)
            {
                GalaxyTabDevices.Add(device);
                SecondScreenSettings.GalaxyTabDevices = GalaxyTabDevices;
                return;
            }

            GalaxyTabDevices.Remove(browseDevice);
            GalaxyTabDevices.Add(device);
            SecondScreenSettings.GalaxyTabDevices = GalaxyTabDevices;
        }
    }
}
