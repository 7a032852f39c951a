/*
 * Checks MiracastDeviceWatcher against Wi-Fi Direct sinks placed in Machine, each with a model
 * name and a byte string of vendor-specific information elements built by VendorElement. Every
 * test starts from Machine.Reset, starts a watcher and reads what its handlers collected. A single
 * Start runs one enumeration and ends with Stopped, so no test calls Stop.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Quavilor.SecondScreen.Device;
using Quavilor.SecondScreen.Device.Miracast;
using Quavilor.SecondScreen.Stubs;
using Windows.Devices.Enumeration;
using Xunit;

// The library keeps static state (McfManager.Current, the settings, the stand-ins): one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Quavilor.SecondScreen.Tests
{
    public class MiracastDeviceWatcherTests
    {
        private static readonly byte[] MicrosoftOui = { 0x00, 0x50, 0xF2 };
        private static readonly byte[] QuavilorOui = { 0x00, 0x00, 0xF0 };
        /// <summary>
        /// A sink carrying this value is reported with IsUsbSupported true, while the TV's
        /// four-byte value gives false.
        /// </summary>
        private static readonly byte[] UsbSupportedValue = new byte[] { 0x20, 0x05, 0x00, 0x09 }.Concat(Encoding.ASCII.GetBytes("127.0.0.1")).ToArray();

        public MiracastDeviceWatcherTests()
        {
            Machine.Reset();
        }

        private static byte[] VendorElement(byte[] oui, byte ouiType, params byte[] value)
        {
            return new byte[] { 0xDD, (byte)(4 + value.Length) }.Concat(oui).Append(ouiType).Concat(value).ToArray();
        }

        /// <summary>
        /// Joins the elements into one array under the information-elements key. With no elements
        /// the array is empty and no vendor element is found.
        /// </summary>
        private static void AddSink(string id, string name, string model, params byte[][] elements)
        {
            Machine.AddDevice(id, name, DeviceInformationKind.AssociationEndpoint, new Dictionary<string, object>
            {
                ["System.Devices.Aep.ModelName"] = model,
                ["System.Devices.WiFiDirect.InformationElements"] = elements.SelectMany(x => x).ToArray(),
            });
        }

        [Fact]
        public void ReportsSinksTheirChangesAndStopsAfterTheFirstEnumeration()
        {
            AddSink("WiFiDirect#a2:b3:c4:d5:e6:f7", "Galaxy Tab S9", "QUAVILOR_MOBILE", VendorElement(MicrosoftOui, 0x04, UsbSupportedValue));
            AddSink("WiFiDirect#02:11:22:33:44:55", "Living room TV", "TV", VendorElement(MicrosoftOui, 0x04, 0x20, 0x05, 0x00, 0x00));
            // A Device-kind entry rather than an AssociationEndpoint, so it is not reported even
            // though it is in Machine.
            Machine.AddDevice("DISPLAY\\1", "Monitor", DeviceInformationKind.Device);
            var added = new List<SecondScreenDevice>();
            var updated = new List<SecondScreenDeviceUpdate>();
            var removed = new List<SecondScreenDeviceUpdate>();
            var results = new List<string>();

            ISecondScreenDeviceWatcher watcher = MiracastDeviceWatcher.CreateWatcher(false);
            // Renaming or removing from inside Added raises Machine's events at once, during
            // Start, and the asserts show the watcher passes them on as Updated and Removed.
            watcher.Added += (sender, device) =>
            {
                added.Add(device);
                if (device.Name == "Galaxy Tab S9")
                {
                    Machine.RenameDevice(device.Id, "Kim's Tab");
                }
                else
                {
                    Machine.RemoveDevice(device.Id);
                }
            };
            watcher.Updated += (sender, update) => updated.Add(update);
            watcher.Removed += (sender, update) => removed.Add(update);
            watcher.EnumerationCompleted += (sender, result) => results.Add("EnumerationCompleted " + result);
            watcher.Stopped += (sender, result) => results.Add("Stopped " + result);
            watcher.Start();

            Assert.Equal(new[] { "Galaxy Tab S9", "Living room TV" }, added.Select(x => x.Name));
            Assert.All(added, x => Assert.Equal(SecondScreenConnectionType.Miracast, x.ConnectionType));
            Assert.Equal(new[] { true, false }, added.Select(x => x.IsUsbSupported));
            Assert.Equal("Kim's Tab", Assert.Single(updated).Name);
            Assert.Equal("WiFiDirect#02:11:22:33:44:55", Assert.Single(removed).Id);
            Assert.Contains("EnumerationCompleted Success", results);
            Assert.Contains("Stopped Success", results);

            // After Stopped has fired, a later rename adds nothing to updated.
            Machine.RenameDevice("WiFiDirect#a2:b3:c4:d5:e6:f7", "Renamed after stop");
            Assert.Single(updated);
        }

        [Fact]
        public void OnlyGalaxyTabRequiredSkipsOtherModelsAndVstDevices()
        {
            // The two Quavilor elements differ only in the third value byte, 0x02 against 0x32.
            // The second sink is the VST device that onlyGalaxyTab skips, and the sink with model
            // TV is skipped as well.
            AddSink("WiFiDirect#a2:00:00:00:00:01", "Galaxy Tab", "QUAVILOR_MOBILE", VendorElement(QuavilorOui, 0x0F, 0x00, 0x02, 0x02, 0x00));
            AddSink("WiFiDirect#a2:00:00:00:00:02", "VST", "QUAVILOR_MOBILE", VendorElement(QuavilorOui, 0x0F, 0x00, 0x02, 0x32, 0x00));
            AddSink("WiFiDirect#a2:00:00:00:00:03", "Other sink", "TV");
            var added = new List<SecondScreenDevice>();

            ISecondScreenDeviceWatcher watcher = MiracastDeviceWatcher.CreateWatcher(true);
            watcher.Added += (sender, device) => added.Add(device);
            watcher.Start();

            Assert.Equal("Galaxy Tab", Assert.Single(added).Name);
        }

        [Fact]
        public void StartedAgainReportsEachSinkOnce()
        {
            AddSink("WiFiDirect#a2:00:00:00:00:01", "Galaxy Tab", "QUAVILOR_MOBILE");
            int addedCount = 0;
            int stoppedCount = 0;

            ISecondScreenDeviceWatcher watcher = MiracastDeviceWatcher.CreateWatcher(false);
            watcher.Added += (sender, device) => addedCount++;
            watcher.Stopped += (sender, result) => stoppedCount++;
            watcher.Start();
            // A second Start runs a whole new enumeration, so the one sink is added once per Start
            // and each run ends with Stopped, giving two of each.
            watcher.Start();

            Assert.Equal(2, addedCount);
            Assert.Equal(2, stoppedCount);
        }
    }
}
