// Finds one Galaxy tablet as the Second Screen app would: as a Miracast sink and over MCF.
using System;
using System.Collections.Generic;
using Quavilor.Mcf;
using Quavilor.SecondScreen.Device;
using Quavilor.SecondScreen.Device.Mcf;
using Quavilor.SecondScreen.Device.Miracast;
using Quavilor.SecondScreen.Stubs;
using Windows.Devices.Enumeration;

// The tablet in range, through the stand-ins: a Miracast sink, and an MCF device with the Second Screen package.
const string MiracastId = "WiFiDirect#a2:b3:c4:d5:e6:f7";
Machine.AddDevice(MiracastId, "Galaxy Tab S10", DeviceInformationKind.AssociationEndpoint,
    new Dictionary<string, object> { ["System.Devices.Aep.ModelName"] = "QUAVILOR_MOBILE" });
McfRemoteDevice tablet = new McfRemoteDevice(DeviceIdConverter.ConvertMiracastIdToMcfId(MiracastId), "Galaxy Tab S10", "Tablet", "SM-X930");
tablet.Packages["com.quavilor.android.secondscreen"] = 821900001;
Machine.AddMcfDevice(tablet);

ISecondScreenDeviceWatcher miracastWatcher = MiracastDeviceWatcher.CreateWatcher(false);
miracastWatcher.Added += (sender, device) => Console.WriteLine(
    $"{device.Name} ({device.ConnectionType}), MCF id {DeviceIdConverter.ConvertMiracastIdToMcfId(device.Id)}");
ISecondScreenDeviceWatcher mcfWatcher = McfDeviceWatcher.CreateWatcher();
mcfWatcher.Added += (sender, device) => Console.WriteLine($"{device.Name} ({device.ConnectionType})");

miracastWatcher.Start();
mcfWatcher.Start();
miracastWatcher.Stop();
mcfWatcher.Stop();
