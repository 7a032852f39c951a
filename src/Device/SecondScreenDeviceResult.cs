namespace Quavilor.SecondScreen.Device;

/// <summary>
/// Carried by the watcher Stopped and EnumerationCompleted events.
/// </summary>
public enum SecondScreenDeviceResult
{
    Success,

    /// <summary>
    /// The property "Package.Background" is not declared in the app manifest.
    /// </summary>
    BackgroundPermissionDenied,
}
