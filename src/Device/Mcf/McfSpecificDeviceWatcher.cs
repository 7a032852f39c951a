/*
 * Filters MCF discovery results to a single target and reports matches through Added. The target
 * is either a device kind or a device id, depending on which factory built the watcher. Start and
 * Stop attach to and detach from DeviceFound on the shared McfManager.Current, and they turn
 * discovery on and off under an instance lock. Each found device is tested against the type first
 * and then against the id. Only the target that the chosen constructor set is assigned; the other
 * keeps its default value.
 */
using Quavilor.SecondScreen.Diagnostics;
using Quavilor.SecondScreen.MCF;
using Windows.Foundation;

namespace Quavilor.SecondScreen.Device.Mcf;

public class McfSpecificDeviceWatcher : ISecondScreenDeviceWatcher
{
    /// <summary>
    /// This is assigned only by the type constructor. A watcher created by id leaves it at Unknwon,
    /// which has the value zero.
    /// </summary>
    public SecondScreenDeviceType TargetDeviceType { get; private set; }

    /// <summary>
    /// This is assigned only by the id constructor. A watcher created by type leaves it null.
    /// </summary>
    public string TargetDeviceId { get; private set; }

    private McfSpecificDeviceWatcher(SecondScreenDeviceType targetDeviceType)
    {
        TargetDeviceType = targetDeviceType;
    }

    private McfSpecificDeviceWatcher(string deviceId)
    {
        TargetDeviceId = deviceId;
    }

    public static ISecondScreenDeviceWatcher CreateWatcher(SecondScreenDeviceType targetDeviceType)
    {
        return new McfSpecificDeviceWatcher(targetDeviceType);
    }

    public static ISecondScreenDeviceWatcher CreateWatcher(string deviceId)
    {
        return new McfSpecificDeviceWatcher(deviceId);
    }

    /// <inheritdoc/>
    public void Start()
    {
        Log.Write("(+)");

        lock (this)
        {
            // Removing before adding stops a repeated Start from subscribing the handler twice.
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

        // TargetDeviceType이 설정된 경우 해당 장치의 타입만 추가한다.
        if (IsTargetDeviceType(mcfDevice))
        {
            OnAdded(mcfDevice);
            return;
        }

        // TargetDeviceId이 설정된 경우 해당 장치의 Id만 추가한다.
        if (IsTargetDeviceId(mcfDevice))
        {
            OnAdded(mcfDevice);
            return;
        }

        // A null device reaches this point, because both checks return false for null.
        Log.Write("Not target device");
    }

    private void OnAdded(McfDevice mcfDevice)
    {
        Added?.Invoke(this, new SecondScreenDevice(mcfDevice.DeviceId, mcfDevice.DisplayName, SecondScreenConnectionType.Mcf));
    }

    private bool IsTargetDeviceType(McfDevice mcfDevice)
    {
        Log.Write("(+)");

        if (mcfDevice is null)
        {
            return false;
        }

        // The enums are matched by their numeric value. For example, Vst is 8 in
        // SecondScreenDeviceType, so it matches the McfDeviceType member whose value is 8.
        if (mcfDevice.DeviceType != (McfDeviceType)TargetDeviceType)
        {
            return false;
        }

        Log.Write($"ModelName = {mcfDevice.ModelName}");
        return true;
    }

    private bool IsTargetDeviceId(McfDevice mcfDevice)
    {
        Log.Write("(+)");

        if (mcfDevice is null)
        {
            return false;
        }

        // String inequality compares ordinally and is case-sensitive, so the id must match
        // exactly.
        if (mcfDevice.DeviceId != TargetDeviceId)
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
