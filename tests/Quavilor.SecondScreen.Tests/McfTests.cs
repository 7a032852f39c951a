using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using Quavilor.Mcf;
using Quavilor.SecondScreen.Device;
using Quavilor.SecondScreen.Device.Mcf;
using Quavilor.SecondScreen.Settings;
using Quavilor.SecondScreen.Stubs;
using Xunit;

namespace Quavilor.SecondScreen.Tests
{
    public class McfTests
    {
        private const string SecondScreenPackage = "com.quavilor.android.secondscreen";
        private const string SmartViewPackage = "com.quavilor.android.smartmirroring";

        public McfTests()
        {
            Machine.Reset();
            // The watcher reads and writes this list, and a listed device is added without a
            // package check, so entries left over from an earlier test would change the results.
            SecondScreenSettings.GalaxyTabDevices = new List<GalaxyTabDevice>();
        }

        /// <summary>
        /// With no package given, the device answers a CheckPackageRequest with version 0, because
        /// Receive falls back to the default when the package is not in its dictionary.
        /// </summary>
        private static McfRemoteDevice AddMcfDevice(string id, string type, string model, string package = null, long version = 0)
        {
            McfRemoteDevice device = new McfRemoteDevice(id, id + " name", type, model);
            if (package != null)
            {
                device.Packages[package] = version;
            }
            Machine.AddMcfDevice(device);
            return device;
        }

        /// <summary>
        /// Turns each watcher event into one string in arrival order, such as "Added tab-1" or
        /// "EnumerationCompleted BackgroundPermissionDenied", so a whole sequence can be checked
        /// with one Assert.Equal.
        /// </summary>
        private static List<string> Record(ISecondScreenDeviceWatcher watcher)
        {
            List<string> events = new List<string>();
            watcher.Added += (sender, device) => events.Add("Added " + device.Id);
            watcher.Updated += (sender, update) => events.Add("Updated " + update.Id + " " + update.Name);
            watcher.Removed += (sender, update) => events.Add("Removed " + update.Id);
            watcher.EnumerationCompleted += (sender, result) => events.Add("EnumerationCompleted " + result);
            return events;
        }

        /// <summary>
        /// The extra data is serialized to a string and stored as a string inside the outer
        /// message, so it is JSON nested inside JSON, which StartIntent.GetExtraData parses as a
        /// second document.
        /// </summary>
        private static string StartIntent(string type)
        {
            JsonObject extraData = new JsonObject { ["type"] = type, ["deviceId"] = "pc-1", ["deviceName"] = "Kim's PC" };
            return new JsonObject { ["type"] = "StartIntent", ["extraData"] = extraData.ToJsonString() }.ToJsonString();
        }

        [Fact]
        public void McfDeviceWatcherAddsGalaxyDevicesThatCanBeSecondScreensAndKeepsWhatItLearned()
        {
            // The watch and the TV have the Second Screen package, yet neither appears among the
            // Added events.
            AddMcfDevice("watch", "Watch", "SM-R960", SecondScreenPackage, 1);
            AddMcfDevice("tv", "Tv", "QN90D", SecondScreenPackage, 1);
            // This earlier tablet model is added without being sent any request, as its empty
            // ReceivedMessages shows.
            McfRemoteDevice earlierTablet = AddMcfDevice("tab-x910", "Tablet", "SM-X910");
            // Smart View versions 821900000 and 821899999 fall on either side of the check: this
            // tablet is added after one request and the next one is not, so 821900000 or more
            // counts as One UI 5 here.
            McfRemoteDevice oneUI5Tablet = AddMcfDevice("tab-x800-one-ui-5", "Tablet", "SM-X800", SmartViewPackage, 821900000);
            AddMcfDevice("tab-x800-one-ui-4", "Tablet", "SM-X800", SmartViewPackage, 821899999);
            McfRemoteDevice phone = AddMcfDevice("phone-s928", "Phone", "SM-S928", SecondScreenPackage, 1);
            AddMcfDevice("tab-s928-without-package", "Tablet", "SM-S928");

            ISecondScreenDeviceWatcher watcher = McfDeviceWatcher.CreateWatcher();
            List<string> events = Record(watcher);
            watcher.Start();
            watcher.Stop();

            Assert.Equal(new[] { "Added tab-x910", "Added tab-x800-one-ui-5", "Added phone-s928" }, events);
            Assert.Empty(earlierTablet.ReceivedMessages);
            Assert.Contains(SmartViewPackage, Assert.Single(oneUI5Tablet.ReceivedMessages));
            Assert.Contains(SecondScreenPackage, Assert.Single(phone.ReceivedMessages));
            // The saved list holds the three added devices and the tablet without a package, each
            // marked One UI 5 or higher. The watch, the TV and the One UI 4 tablet are not saved.
            Assert.Equal(new[] { "tab-x910 True False", "tab-x800-one-ui-5 True False", "phone-s928 True True", "tab-s928-without-package True False" },
                SecondScreenSettings.GalaxyTabDevices.Select(x => $"{x.DeviceId} {x.IsOneUI5OrHigher} {x.HasSecondScreenPackage}"));
        }

        [Fact]
        public void McfDeviceWatcherAddsEveryDeviceWhoseAnswerComesLate()
        {
            McfRemoteDevice[] devices =
            {
                AddMcfDevice("tab-x800", "Tablet", "SM-X800", SmartViewPackage, 821900000),
                AddMcfDevice("phone-s928", "Phone", "SM-S928", SecondScreenPackage, 1),
                AddMcfDevice("tab-x900", "Tablet", "SM-X900", SmartViewPackage, 821900000),
            };
            // With AnswersLate set, each device keeps its CheckPackageResponse until SendAnswers,
            // so Start returns before any answer has arrived.
            foreach (McfRemoteDevice device in devices)
            {
                device.AnswersLate = true;
            }

            ISecondScreenDeviceWatcher watcher = McfDeviceWatcher.CreateWatcher();
            List<string> events = Record(watcher);
            watcher.Start();
            // The answers arrive after Start, one device at a time, and the watcher still adds
            // each device in the order its answer comes, before Stop.
            foreach (McfRemoteDevice device in devices)
            {
                device.SendAnswers();
            }
            watcher.Stop();

            Assert.Equal(new[] { "Added tab-x800", "Added phone-s928", "Added tab-x900" }, events);
        }

        [Fact]
        public void McfDeviceWatcherFollowsKnownDevicesWithoutAskingUntilStopped()
        {
            SecondScreenSettings.GalaxyTabDevices = new List<GalaxyTabDevice>
            {
                new GalaxyTabDevice("phone-known") { IsOneUI5OrHigher = true, HasSecondScreenPackage = true },
                new GalaxyTabDevice("phone-known-without-package") { IsOneUI5OrHigher = true, HasSecondScreenPackage = false },
            };
            // Saved as having the package, this phone has none in range and is still added,
            // without a request, so the saved entry decides.
            McfRemoteDevice known = AddMcfDevice("phone-known", "Phone", "SM-S928");
            // This phone now has the package but is not added and receives no request, because its
            // saved entry says it lacks the package.
            McfRemoteDevice withoutPackage = AddMcfDevice("phone-known-without-package", "Phone", "SM-S928", SecondScreenPackage, 1);
            AddMcfDevice("tab-x910", "Tablet", "SM-X910");

            ISecondScreenDeviceWatcher watcher = McfDeviceWatcher.CreateWatcher();
            List<string> events = Record(watcher);
            watcher.Start();
            // A rename and removals during the scan come through as Updated and Removed, including
            // for tab-x910, which was added without a request.
            Machine.RenameMcfDevice("phone-known", "Kim's phone");
            Machine.RemoveMcfDevice("phone-known");
            Machine.RemoveMcfDevice("tab-x910");
            watcher.Stop();
            // Added after Stop, so no event follows and the recorded list ends with the removals.
            AddMcfDevice("phone-late", "Phone", "SM-S928", SecondScreenPackage, 1);

            Assert.Equal(new[] { "Added phone-known", "Added tab-x910", "Updated phone-known Kim's phone", "Removed phone-known", "Removed tab-x910" },
                events);
            Assert.Empty(known.ReceivedMessages);
            Assert.Empty(withoutPackage.ReceivedMessages);
        }

        [Fact]
        public void McfDeviceWatcherReportsBackgroundPermissionDenied()
        {
            // With background access denied, McfRuntime.StartScan throws
            // UnauthorizedAccessException. The watcher reports that as a single
            // EnumerationCompleted with BackgroundPermissionDenied and adds nothing, though a
            // qualifying phone is in range.
            Machine.BackgroundAccessAllowed = false;
            AddMcfDevice("phone-s928", "Phone", "SM-S928", SecondScreenPackage, 1);

            ISecondScreenDeviceWatcher watcher = McfDeviceWatcher.CreateWatcher();
            List<string> events = Record(watcher);
            watcher.Start();
            watcher.Stop();

            Assert.Equal(new[] { "EnumerationCompleted BackgroundPermissionDenied" }, events);
        }

        [Fact]
        public void McfSpecificDeviceWatcherAddsDevicesOfItsTypeOrId()
        {
            AddMcfDevice("tab-1", "Tablet", "SM-X910");
            AddMcfDevice("phone-1", "Phone", "SM-S928");
            AddMcfDevice("vst-1", "VST", "VST");

            // The tablet watcher skips the phone and the VST device. The id watcher below picks
            // phone-1 out of the three by its id alone.
            ISecondScreenDeviceWatcher tabletWatcher = McfSpecificDeviceWatcher.CreateWatcher(SecondScreenDeviceType.Tablet);
            List<string> tabletEvents = Record(tabletWatcher);
            tabletWatcher.Start();
            tabletWatcher.Stop();
            ISecondScreenDeviceWatcher idWatcher = McfSpecificDeviceWatcher.CreateWatcher("phone-1");
            List<string> idEvents = Record(idWatcher);
            idWatcher.Start();
            idWatcher.Stop();

            Assert.Equal(new[] { "Added tab-1" }, tabletEvents);
            Assert.Equal(new[] { "Added phone-1" }, idEvents);
        }

        [Fact]
        public void LocalPcDeviceWatcherAddsVstDevices()
        {
            AddMcfDevice("tab-1", "Tablet", "SM-X910");
            AddMcfDevice("vst-1", "VST", "VST");

            // Only the VST device is reported, the opposite of what the tablet watcher in the
            // previous test picks.
            ISecondScreenDeviceWatcher watcher = LocalPcDeviceWatcher.CreateWatcher();
            List<string> events = Record(watcher);
            watcher.Start();
            watcher.Stop();

            Assert.Equal(new[] { "Added vst-1" }, events);
        }

        [Fact]
        public void McfDeviceAdvertiserTakesStartIntentsAndAnswersPackageChecks()
        {
            // Installed as 1.2.3.4. The expected answer 1000200030004 equals 1×10^12 + 2×10^8 +
            // 3×10^4 + 4, that is, major, minor, build and revision in blocks of four digits.
            Machine.InstallPackage("Quavilor.SecondScreen", 1, 2, 3, 4);
            McfRemoteDevice phone = AddMcfDevice("phone-advertised-to", "Phone", "SM-S928");
            List<ConnectionRequestReceivedEventArgs> requests = new List<ConnectionRequestReceivedEventArgs>();

            McfDeviceAdvertiser advertiser = McfDeviceAdvertiser.Create();
            advertiser.ConnectionRequestReceived += (sender, request) => requests.Add(request);
            advertiser.Start();
            // Only the intent whose extra data has type "start" becomes a connection request; the
            // "stop" one raises nothing.
            phone.Send(StartIntent("start"));
            phone.Send(StartIntent("stop"));
            phone.Send("{\"type\":\"CheckPackageRequest\",\"package\":\"Quavilor.SecondScreen\"}");
            // A package that is not installed gets no answer, so the phone receives only the one
            // response checked below.
            phone.Send("{\"type\":\"CheckPackageRequest\",\"package\":\"Quavilor.NotInstalled\"}");
            advertiser.Stop();
            // Sent after Stop, this intent is dropped by McfRemoteDevice.Send because the runtime
            // is no longer advertising, so one request remains.
            phone.Send(StartIntent("start"));

            ConnectionRequestReceivedEventArgs connectionRequest = Assert.Single(requests);
            // McfId is the sending device's MCF id, while Device carries the id and name from the
            // intent's extra data, with connection type LocalPc.
            Assert.Equal("phone-advertised-to", connectionRequest.McfId);
            Assert.Equal(new[] { "pc-1", "Kim's PC", "LocalPc" },
                new[] { connectionRequest.Device.Id, connectionRequest.Device.Name, connectionRequest.Device.ConnectionType.ToString() });
            JsonNode response = JsonNode.Parse(Assert.Single(phone.ReceivedMessages));
            Assert.Equal("CheckPackageResponse", (string)response["type"]);
            Assert.Equal(1000200030004, (long)response["version"]);
        }
    }
}
