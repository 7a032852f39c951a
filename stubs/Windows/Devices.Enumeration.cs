// Stand-in for WinRT's Windows.Devices.Enumeration: the devices Windows sees are the ones put there through Machine.
// A watcher follows Windows' documented states and raises its events on the calling thread; it matches devices by
// kind and does not evaluate the AQS filter.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Quavilor.SecondScreen.Stubs;
using Windows.Foundation;

namespace Windows.Devices.Enumeration
{
    public enum DeviceInformationKind
    {
        Device = 3,
        AssociationEndpoint = 5,
    }

    public enum DeviceWatcherStatus
    {
        Created,
        Started,
        EnumerationCompleted,
        Stopping,
        Stopped,
        Aborted,
    }

    public class DeviceInformation
    {
        internal DeviceInformation(string id, string name, DeviceInformationKind kind, IReadOnlyDictionary<string, object> properties)
        {
            Id = id;
            Name = name;
            Kind = kind;
            Properties = properties;
        }

        public string Id { get; private set; }
        public string Name { get; internal set; }
        public DeviceInformationKind Kind { get; private set; }
        public IReadOnlyDictionary<string, object> Properties { get; private set; }

        /// <summary>
        /// additionalProperties is ignored: a device's Properties hold whatever Machine was given,
        /// whereas Windows fills in only the requested keys.
        /// </summary>
        public static DeviceWatcher CreateWatcher(string aqsFilter, IEnumerable<string> additionalProperties, DeviceInformationKind kind)
        {
            return new DeviceWatcher(kind);
        }

        public static Task<IReadOnlyList<DeviceInformation>> FindAllAsync(string aqsFilter, IEnumerable<string> additionalProperties, DeviceInformationKind kind)
        {
            return Task.FromResult<IReadOnlyList<DeviceInformation>>(Machine.FindAll(kind));
        }
    }

    public class DeviceInformationUpdate
    {
        internal DeviceInformationUpdate(string id, IReadOnlyDictionary<string, object> properties)
        {
            Id = id;
            Properties = properties;
        }

        public string Id { get; private set; }
        public IReadOnlyDictionary<string, object> Properties { get; private set; }
    }

    public class DeviceWatcher
    {
        private readonly DeviceInformationKind kind;

        internal DeviceWatcher(DeviceInformationKind kind)
        {
            this.kind = kind;
        }

        public event TypedEventHandler<DeviceWatcher, DeviceInformation> Added;
        public event TypedEventHandler<DeviceWatcher, DeviceInformationUpdate> Updated;
        public event TypedEventHandler<DeviceWatcher, DeviceInformationUpdate> Removed;
        public event TypedEventHandler<DeviceWatcher, object> EnumerationCompleted;
        public event TypedEventHandler<DeviceWatcher, object> Stopped;

        public DeviceWatcherStatus Status { get; private set; } = DeviceWatcherStatus.Created;

        /// <summary>
        /// Windows raises Added after the initial enumeration only when Updated and Removed also
        /// have handlers; this stub raises it with Added alone.
        /// </summary>
        public void Start()
        {
            if (Status != DeviceWatcherStatus.Created && Status != DeviceWatcherStatus.Stopped && Status != DeviceWatcherStatus.Aborted)
            {
                throw new InvalidOperationException("A watcher starts only when it is created, stopped or aborted; it is " + Status);
            }

            Status = DeviceWatcherStatus.Started;
            Machine.DeviceAdded += Machine_DeviceAdded;
            Machine.DeviceUpdated += Machine_DeviceUpdated;
            Machine.DeviceRemoved += Machine_DeviceRemoved;

            foreach (DeviceInformation device in Machine.FindAll(kind))
            {
                Added?.Invoke(this, device);
            }

            if (Status == DeviceWatcherStatus.Started)
            {
                Status = DeviceWatcherStatus.EnumerationCompleted;
                EnumerationCompleted?.Invoke(this, null);
            }
        }

        public void Stop()
        {
            if (Status != DeviceWatcherStatus.Started && Status != DeviceWatcherStatus.EnumerationCompleted)
            {
                throw new InvalidOperationException("A watcher stops only when it is started; it is " + Status);
            }

            // Windows stays in Stopping until pending events have been delivered and raises
            // Stopped later; here both states pass within this call.
            Status = DeviceWatcherStatus.Stopping;
            Machine.DeviceAdded -= Machine_DeviceAdded;
            Machine.DeviceUpdated -= Machine_DeviceUpdated;
            Machine.DeviceRemoved -= Machine_DeviceRemoved;
            Status = DeviceWatcherStatus.Stopped;
            Stopped?.Invoke(this, null);
        }

        private void Machine_DeviceAdded(DeviceInformation device)
        {
            if (device.Kind == kind)
            {
                Added?.Invoke(this, device);
            }
        }

        private void Machine_DeviceUpdated(DeviceInformation device, DeviceInformationUpdate update)
        {
            if (device.Kind == kind)
            {
                Updated?.Invoke(this, update);
            }
        }

        private void Machine_DeviceRemoved(DeviceInformation device, DeviceInformationUpdate update)
        {
            if (device.Kind == kind)
            {
                Removed?.Invoke(this, update);
            }
        }
    }
}
