using Windows.Foundation;

namespace Quavilor.SecondScreen.Device;

/// <summary>
/// Device 검색을 수행하는 인터페이스
/// </summary>
public interface ISecondScreenDeviceWatcher
{
    /// <summary>
    /// The Added event is raised when a device is added to the watcher
    /// </summary>
    event TypedEventHandler<ISecondScreenDeviceWatcher, SecondScreenDevice> Added;

    /// <summary>
    /// The Updated event is raised when a device that was already added to the watcher has changed. The Added event will be 
    /// raised before the Updated event is raised for a newly added device.
    /// </summary>
    event TypedEventHandler<ISecondScreenDeviceWatcher, SecondScreenDeviceUpdate> Updated;

    /// <summary>
    /// The Removed event is raised when a device that was already added has been removed.
    /// </summary>
    event TypedEventHandler<ISecondScreenDeviceWatcher, SecondScreenDeviceUpdate> Removed;

    /// <summary>
    /// The Stopped event is raised when the watcher stops.
    /// </summary>
    event TypedEventHandler<ISecondScreenDeviceWatcher, SecondScreenDeviceResult> Stopped;

    /// <summary>
    /// The EnumerationCompleted event is raised when the watcher completes the enumeration of devices.
    /// </summary>
    event TypedEventHandler<ISecondScreenDeviceWatcher, SecondScreenDeviceResult> EnumerationCompleted;

    /// <summary>
    /// 검색을 시작한다.
    /// </summary>
    void Start();

    /// <summary>
    /// 검색을 종료한다.
    /// </summary>
    void Stop();
}
