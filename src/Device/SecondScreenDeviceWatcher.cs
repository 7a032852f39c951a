/*
 * Base for second-screen discovery: wraps one platform DeviceWatcher, built in the constructor
 * from a query, property list and information kind, and re-raises its results as its own events.
 * Subclasses attach the Added, Updated and Removed handlers and forward through OnAdded, OnUpdated
 * and OnRemoved, while the base listens for Stopped and EnumerationCompleted. Start and Stop check
 * the watcher status under a lock on the instance and log failures rather than throw. When
 * enumeration completes the watcher is stopped, so reports end after the first full pass.
 */
using Quavilor.SecondScreen.Diagnostics;
using System;
using Windows.Devices.Enumeration;
using Windows.Foundation;

namespace Quavilor.SecondScreen.Device
{
    public class SecondScreenDeviceWatcher : ISecondScreenDeviceWatcher
    {
        DeviceWatcher _deviceWatcher;

        public event TypedEventHandler<ISecondScreenDeviceWatcher, SecondScreenDevice> Added;
        public event TypedEventHandler<ISecondScreenDeviceWatcher, SecondScreenDeviceUpdate> Updated;
        public event TypedEventHandler<ISecondScreenDeviceWatcher, SecondScreenDeviceUpdate> Removed;
        public event TypedEventHandler<ISecondScreenDeviceWatcher, SecondScreenDeviceResult> Stopped;
        public event TypedEventHandler<ISecondScreenDeviceWatcher, SecondScreenDeviceResult> EnumerationCompleted;

        public DeviceWatcher DeviceWatcher { get { return _deviceWatcher; } private set { _deviceWatcher = value; } }
        public string ConnectionDeviceQueryString { get; private set; }

        protected SecondScreenDeviceWatcher(string connectionDeviceQueryString, string[] propertyKeys, DeviceInformationKind deviceInformationKind)
        {
            ConnectionDeviceQueryString = connectionDeviceQueryString;
            // If this yields null, Start and Stop do nothing and no events are ever raised.
            DeviceWatcher = CreateWatcher(connectionDeviceQueryString, propertyKeys, deviceInformationKind);

            if (DeviceWatcher != null)
            {
                // Subscribed once here, unlike the added, updated and removed handlers that
                // subclasses attach.
                DeviceWatcher.Stopped += DeviceWatcher_Stopped;
                DeviceWatcher.EnumerationCompleted += DeviceWatcher_EnumerationCompleted;
            }
        }

        private DeviceWatcher CreateWatcher(string connectionDeviceQueryString, string[] propertyKeys, DeviceInformationKind deviceInformationKind)
        {
            Log.Write("(+)");
            return DeviceInformation.CreateWatcher(connectionDeviceQueryString, propertyKeys, deviceInformationKind);
        }

        public virtual void Start()
        {
            Log.Write("(+)");

            try
            {
                // Locking on the instance serializes Start and Stop against each other, and the
                // status check skips starting a watcher that is already running.
                lock (this)
                {
                    if (DeviceWatcher != null && DeviceWatcher.Status != DeviceWatcherStatus.Started)
                    {
                        DeviceWatcher.Start();
                    }
                }

            }
            catch (Exception e)
            {
                // Failures are only logged, so the caller gets no signal.
                Log.Write("Exception : " + e.Message);
            }
        }

        public virtual void Stop()
        {
            Log.Write("(+)");

            try
            {
                lock (this)
                {
                    // Stop is called only from the two running states; in any other state this
                    // does nothing.
                    if (DeviceWatcher != null && (DeviceWatcher.Status == DeviceWatcherStatus.Started || DeviceWatcher.Status == DeviceWatcherStatus.EnumerationCompleted))
                    {
                        DeviceWatcher.Stop();
                    }
                }
            }
            catch (Exception e)
            {
                Log.Write("Exception : " + e.Message);
            }
        }

        /// <summary>
        /// These helpers let subclasses raise the events, which C# allows only inside the declaring
        /// class.
        /// </summary>
        protected void OnAdded(ISecondScreenDeviceWatcher watcher, SecondScreenDevice device)
        {
            Added?.Invoke(watcher, device);
        }

        protected void OnUpdated(ISecondScreenDeviceWatcher watcher, SecondScreenDeviceUpdate device)
        {
            Updated?.Invoke(watcher, device);
        }

        protected void OnRemoved(ISecondScreenDeviceWatcher watcher, SecondScreenDeviceUpdate device)
        {
            Removed?.Invoke(watcher, device);
        }

        private void DeviceWatcher_Stopped(Windows.Devices.Enumeration.DeviceWatcher sender, object e)
        {
            Log.Write("(+)");
            // Always reports Success, with no detail about why the watcher stopped.
            Stopped?.Invoke(this, SecondScreenDeviceResult.Success);
        }

        private void DeviceWatcher_EnumerationCompleted(Windows.Devices.Enumeration.DeviceWatcher sender, object e)
        {
            Log.Write("(+)");

            // A stop is requested before listeners hear of completion; DeviceWatcher_Stopped
            // raises Stopped once the watcher has actually stopped.
            Stop();
            EnumerationCompleted?.Invoke(this, SecondScreenDeviceResult.Success);
        }
    }
}
