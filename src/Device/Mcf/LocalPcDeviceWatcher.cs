/*
 * Filters MCF discovery results down to devices whose DeviceType is VST and reports each match
 * through Added as a SecondScreenDevice. Start subscribes to DeviceFound on the shared
 * McfManager.Current and starts discovery, and Stop unsubscribes and stops it, so matches are only
 * reported between the two calls. Added is the only event this class raises.
 */
using Quavilor.SecondScreen.Diagnostics;
using Quavilor.SecondScreen.MCF;
using Windows.Foundation;

namespace Quavilor.SecondScreen.Device.Mcf;

/// <inheritdoc/>
public class LocalPcDeviceWatcher : ISecondScreenDeviceWatcher
{
    private LocalPcDeviceWatcher()
    {
    }

    /// <summary>
    /// The constructor is private, so this factory is the only way to get an instance, and callers
    /// see only the interface.
    /// </summary>
    public static ISecondScreenDeviceWatcher CreateWatcher()
    {
        return new LocalPcDeviceWatcher();
    }

    /// <inheritdoc/>
    public void Start()
    {
        Log.Write("(+)");

        // Locking the instance keeps a Start and a Stop on the same watcher from interleaving
        // their subscription and discovery calls.
        lock (this)
        {
            // Removing before adding means that calling Start twice still leaves one subscription,
            // so each found device raises Added once rather than twice.
            McfManager.Current.DeviceFound -= Current_DeviceFound;
            McfManager.Current.DeviceFound += Current_DeviceFound;
            McfManager.Current.StartDiscovery();
        }
    }

    /// <inheritdoc/>
    public void Stop()
    {
        Log.Write("(+)");

        lock (this)
        {
            McfManager.Current.DeviceFound -= Current_DeviceFound;
            McfManager.Current.StopDiscovery();
        }
    }

    /// <summary>
    /// Callback method for the McfManager.DeviceFound event.
    /// </summary>
    private void Current_DeviceFound(object sender, McfDevice mcfDevice)
    {
        Log.Write("(+)");

        // A null device or a non-VST device is logged and dropped without raising any event.
        if (!IsLocalPcSupported(mcfDevice))
        {
            Log.Write("Not supported model");
            return;
        }

        OnAdded(mcfDevice);
    }

    private void OnAdded(McfDevice mcfDevice)
    {
        // Added runs synchronously on the thread that raised DeviceFound. When nothing is
        // subscribed, the found device is discarded.
        Added?.Invoke(this, new SecondScreenDevice(mcfDevice.DeviceId, mcfDevice.DisplayName, SecondScreenConnectionType.Mcf));
    }

    private bool IsLocalPcSupported(McfDevice mcfDevice)
    {
        Log.Write("(+)");

        if (mcfDevice is null)
        {
            return false;
        }
        // Only VST devices pass. The model name is logged but plays no part in the decision.
        if (mcfDevice.DeviceType != McfDeviceType.VST)
        {
            return false;
        }

        Log.Write($"ModelName = {mcfDevice.ModelName}");
        return true;
    }

    #region Event Handlers

    #region ISecondScreenDeviceWatcher Members

    /// <inheritdoc/>
    public event TypedEventHandler<ISecondScreenDeviceWatcher, SecondScreenDevice> Added;

    /// <inheritdoc/>
    public event TypedEventHandler<ISecondScreenDeviceWatcher, SecondScreenDeviceUpdate> Updated;

    /// <inheritdoc/>
    public event TypedEventHandler<ISecondScreenDeviceWatcher, SecondScreenDeviceUpdate> Removed;

    /// <inheritdoc/>
    public event TypedEventHandler<ISecondScreenDeviceWatcher, SecondScreenDeviceResult> Stopped;

    /// <inheritdoc/>
    public event TypedEventHandler<ISecondScreenDeviceWatcher, SecondScreenDeviceResult> EnumerationCompleted;

    #endregion

    #endregion
}
