/*
 * Checks how the second-screen helpers identify devices: turning Miracast ids into other id forms,
 * naming the local computer, recognising the manufacturer, reading the Bluetooth radio and finding
 * the connected Miracast sink. All tests run against the stub Machine, and the naming tests also
 * read or write SecondScreenSettings, so both hold static state shared between tests.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Quavilor.SecondScreen.Device;
using Quavilor.SecondScreen.Settings;
using Quavilor.SecondScreen.Stubs;
using Windows.Devices.Enumeration;
using Xunit;

namespace Quavilor.SecondScreen.Tests
{
    public class WindowsHelperTests
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so this reset runs before every test;
        /// without it a name that one test stored in settings would be returned in the next.
        /// </summary>
        public WindowsHelperTests()
        {
            Machine.Reset();
            SecondScreenSettings.LocalDeviceName = null;
            SecondScreenSettings.QuavilorAccountName = null;
        }

        [Fact]
        public void ConvertsMiracastIdToMcfIdAndP2PId()
        {
            Assert.Equal("-1412655621", DeviceIdConverter.ConvertMiracastIdToMcfId("WiFiDirect#a2:b3:c4:d5:e6:f7"));
            Assert.Equal("1861243322", DeviceIdConverter.ConvertMiracastIdToP2PId("WiFiDirect#a2:b3:c4:d5:e6:f7"));
            // Empty input and a bare partial address without the WiFiDirect# prefix both give an
            // empty string rather than throwing.
            Assert.Equal("", DeviceIdConverter.ConvertMiracastIdToMcfId(""));
            Assert.Equal("", DeviceIdConverter.ConvertMiracastIdToMcfId("a2:b3:c4"));
            Assert.Equal("", DeviceIdConverter.ConvertMiracastIdToP2PId(""));
            Assert.Equal("", DeviceIdConverter.ConvertMiracastIdToP2PId("a2:b3:c4"));
        }

        [Fact]
        public void QuavilorComputerIsNamedAfterAccountAndModel()
        {
            Machine.SystemManufacturer = "Quavilor";
            Machine.SystemProductName = "Galaxy Book4 Edge";
            Machine.SystemFamily = "Galaxy Book4 Edge";
            SecondScreenSettings.QuavilorAccountName = "Kim";

            // The leading Galaxy word of the model is dropped and the account name is made
            // possessive.
            Assert.Equal("Kim's Book4 Edge", LocalDeviceInformation.GetLocalDeviceName());
            Assert.Equal("Kim's Book4 Edge", SecondScreenSettings.LocalDeviceName);
        }

        [Fact]
        public void OtherComputerIsNamedByItsFriendlyNameAndKeptNameWins()
        {
            Machine.SystemManufacturer = "Contoso";
            Machine.FriendlyName = "desk-pc";

            Assert.Equal("desk-pc", LocalDeviceInformation.GetLocalDeviceName());
            Assert.Equal("desk-pc", SecondScreenSettings.LocalDeviceName);

            // Once a name is stored it is returned as is, although the stub's friendly name is
            // still desk-pc.
            SecondScreenSettings.LocalDeviceName = "Living room PC";
            Assert.Equal("Living room PC", LocalDeviceInformation.GetLocalDeviceName());
        }

        [Fact]
        public void QuavilorComputerIsKnownByEitherManufacturerName()
        {
            Machine.SystemManufacturer = "QUAVILOR ELECTRONICS CO., LTD.";
            Assert.True(LocalDeviceInformation.IsQuavilorComputer());
            Machine.SystemManufacturer = "Quavilor";
            Assert.True(LocalDeviceInformation.IsQuavilorComputer());
            // The match is on whole names, not prefixes: Quavilor passes but Quavilor Inc. fails.
            Machine.SystemManufacturer = "Quavilor Inc.";
            Assert.False(LocalDeviceInformation.IsQuavilorComputer());
        }

        [Fact]
        public void ReadsLmpVersionOfTheBluetoothRadio()
        {
            // No setup runs here, so 10 is what the stub radio reports after reset.
            Assert.Equal(10, LocalDeviceInformation.GetLocalBluetoothLmpVersion());
        }

        [Fact]
        public async Task ReadsTheMiracastSinkOfTheConnectedDisplay()
        {
            // With no devices added, both lookups give empty strings.
            Assert.Equal("", await RemoteDeviceInformation.GetRemoteDeviceId());
            Assert.Equal("", await RemoteDeviceInformation.GetRemoteDeviceName());

            // The monitor's parent property points at the sink. The expected id keeps the
            // MiracastSink segment and the address, joined with '#', without the trailing
            // #Miracast, and the name comes from the sink, not the monitor.
            Machine.AddDevice("SWD\\MiracastSink\\b6:3a:28:11:22:33#Miracast", "Galaxy Tab S9", DeviceInformationKind.Device);
            Machine.AddDevice("DISPLAY\\QUA0001\\1", "Generic monitor", DeviceInformationKind.Device,
                new Dictionary<string, object> { ["System.Devices.Parent"] = "SWD\\MiracastSink\\b6:3a:28:11:22:33#Miracast" });

            Assert.Equal("MiracastSink#b6:3a:28:11:22:33", await RemoteDeviceInformation.GetRemoteDeviceId());
            Assert.Equal("Galaxy Tab S9", await RemoteDeviceInformation.GetRemoteDeviceName());
        }
    }
}
