/*
 * Wraps the static McfRuntime in a single instance, Current, whose constructor subscribes to the
 * runtime's found, changed, lost and message events. Found and changed devices are converted to
 * McfDevice and replace any entry with the same id in a locked list; lost devices are removed from
 * it. Incoming messages are parsed, dispatched on their "type" value and deserialized into the
 * matching message class. Outgoing messages are serialized with the same options and given a
 * "type" equal to their class name, so both directions agree on names.
 */
using Quavilor.Mcf;
using Quavilor.SecondScreen.Diagnostics;
using Quavilor.SecondScreen.MCF.Message;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using System.Threading.Tasks;

namespace Quavilor.SecondScreen.MCF
{
    /// <summary>
    /// The PC's side of MCF: discovers the Galaxy devices in range, advertises the PC, and carries the messages
    /// between them as JSON objects whose kind is in "type".
    /// </summary>
    public class McfManager
    {
        /// <summary>
        /// Web defaults use camelCase names on writing and case-insensitive matching on reading.
        /// WhenWritingNull drops null properties, so a CheckPackageResponse whose Package is null
        /// is sent without "package".
        /// </summary>
        private static readonly JsonSerializerOptions MessageSerializerOptions = new JsonSerializerOptions(JsonSerializerDefaults.Web)
        {
            DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
        };

        /// <summary>
        /// Guarded by locking on itself. KeepFoundDevice removes before it adds, so each DeviceId
        /// appears at most once.
        /// </summary>
        private readonly List<McfDevice> foundDevices = new List<McfDevice>();

        /// <summary>
        /// The runtime handlers are attached only when this instance is created, so no runtime
        /// event reaches this class's events before Current has been touched.
        /// </summary>
        public static McfManager Current { get; } = new McfManager();

        public event EventHandler<McfDevice> DeviceFound;
        public event EventHandler<McfDevice> DeviceUpdated;
        public event EventHandler<McfDevice> DeviceDisappeared;
        public event EventHandler BackgroundPermissionErrorOccurred;
        public event EventHandler<StartIntentReceivedEventArgs> StartIntentReceived;
        public event EventHandler<CheckPackageRequestReceivedEventArgs> CheckPackageRequestReceived;
        public event EventHandler<CheckPackageResponseReceivedEventArgs> CheckPackageResponseReceived;

        private McfManager()
        {
            McfRuntime.DeviceFound += Runtime_DeviceFound;
            McfRuntime.DeviceChanged += Runtime_DeviceChanged;
            McfRuntime.DeviceLost += Runtime_DeviceLost;
            McfRuntime.MessageReceived += Runtime_MessageReceived;
        }

        public IReadOnlyList<McfDevice> FoundDevices
        {
            get
            {
                lock (foundDevices)
                {
                    // Returns a snapshot taken under the lock, so callers can enumerate it while
                    // runtime events keep changing the list.
                    return foundDevices.ToList();
                }
            }
        }

        public void StartDiscovery()
        {
            Log.Write("(+)");

            try
            {
                McfRuntime.StartScan();
            }
            catch (UnauthorizedAccessException e)
            {
                Log.Write("Exception : " + e.Message);
                BackgroundPermissionErrorOccurred?.Invoke(this, EventArgs.Empty);
            }
        }

        public void StopDiscovery()
        {
            Log.Write("(+)");

            McfRuntime.StopScan();
            lock (foundDevices)
            {
                // Forgetting the found devices here means a later StartDiscovery reports every
                // device again through DeviceFound rather than relying on old entries.
                foundDevices.Clear();
            }
        }

        public void StartAdvertisement()
        {
            Log.Write("(+)");
            McfRuntime.StartAdvertising();
        }

        public void StopAdvertisement()
        {
            Log.Write("(+)");
            McfRuntime.StopAdvertising();
        }

        public Task SendSimpleMessage(string deviceId, object message)
        {
            Log.Write("(+) deviceId = " + Log.MaskString(deviceId) + ", message = " + message.GetType().Name);

            // Serializing with the runtime type includes every property of the actual message
            // class, not just those of the declared object type. A null message throws at GetType,
            // before anything is sent.
            JsonObject json = JsonSerializer.SerializeToNode(message, message.GetType(), MessageSerializerOptions).AsObject();
            // Puts the class name first: new CheckPackageRequest("com.x") is sent as
            // {"type":"CheckPackageRequest","package":"com.x"}. Runtime_MessageReceived matches
            // these names with nameof.
            json.Insert(0, "type", message.GetType().Name);
            return McfRuntime.SendAsync(deviceId, json.ToJsonString());
        }

        private void Runtime_DeviceFound(McfRemoteDevice remoteDevice)
        {
            Log.Write("(+) Id = " + Log.MaskString(remoteDevice.Id));
            DeviceFound?.Invoke(this, KeepFoundDevice(remoteDevice));
        }

        private void Runtime_DeviceChanged(McfRemoteDevice remoteDevice)
        {
            Log.Write("(+) Id = " + Log.MaskString(remoteDevice.Id));
            DeviceUpdated?.Invoke(this, KeepFoundDevice(remoteDevice));
        }

        private void Runtime_DeviceLost(McfRemoteDevice remoteDevice)
        {
            Log.Write("(+) Id = " + Log.MaskString(remoteDevice.Id));
            lock (foundDevices)
            {
                // Removes by id and then raises DeviceDisappeared with a fresh McfDevice built
                // from the lost device, not the instance held in the list.
                foundDevices.RemoveAll(x => x.DeviceId == remoteDevice.Id);
            }
            DeviceDisappeared?.Invoke(this, ToMcfDevice(remoteDevice));
        }

        private void Runtime_MessageReceived(McfRemoteDevice sender, string message)
        {
            Log.Write("(+) Id = " + Log.MaskString(sender.Id));

            McfDevice device = ToMcfDevice(sender);
            // A message without a string "type" gives null and falls to the default branch. The
            // "type" key itself has no matching member in the message classes, so deserialization
            // skips it.
            switch ((string)JsonNode.Parse(message)["type"])
            {
                case nameof(StartIntent):
                    StartIntentReceived?.Invoke(this, new StartIntentReceivedEventArgs(device, Deserialize<StartIntent>(message)));
                    break;
                case nameof(CheckPackageRequest):
                    CheckPackageRequestReceived?.Invoke(this, new CheckPackageRequestReceivedEventArgs(device, Deserialize<CheckPackageRequest>(message)));
                    break;
                case nameof(CheckPackageResponse):
                    CheckPackageResponseReceived?.Invoke(this, new CheckPackageResponseReceivedEventArgs(device, Deserialize<CheckPackageResponse>(message)));
                    break;
                default:
                    Log.Write("Unknown message");
                    break;
            }
        }

        /// <summary>
        /// Uses the same options as sending. CheckPackageRequest and CheckPackageResponse are built
        /// through their constructors, whose parameter binds to the JSON property of the same name,
        /// for example "version".
        /// </summary>
        private static T Deserialize<T>(string message)
        {
            return JsonSerializer.Deserialize<T>(message, MessageSerializerOptions);
        }

        private McfDevice KeepFoundDevice(McfRemoteDevice remoteDevice)
        {
            McfDevice device = ToMcfDevice(remoteDevice);
            lock (foundDevices)
            {
                // Replacing rather than adding means a changed device takes its new values and
                // moves to the end of the list.
                foundDevices.RemoveAll(x => x.DeviceId == device.DeviceId);
                foundDevices.Add(device);
            }
            return device;
        }

        private static McfDevice ToMcfDevice(McfRemoteDevice remoteDevice)
        {
            // Matching ignores case: "tablet" gives Tablet. A name that is not in the enum, or a
            // null type, leaves Unknown. A numeric string is taken as the value: "2" gives Tablet.
            Enum.TryParse(remoteDevice.Type, true, out McfDeviceType deviceType);
            return new McfDevice(remoteDevice.Id, remoteDevice.Name, deviceType, remoteDevice.Model);
        }
    }
}
