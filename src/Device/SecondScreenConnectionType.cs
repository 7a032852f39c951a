namespace Quavilor.SecondScreen.Device;

/// <summary>
/// Type of connections
/// </summary>
public enum SecondScreenConnectionType
{
    Miracast,
    /// <summary>
    /// Both MCF watchers tag every device they add with this value.
    /// </summary>
    Mcf,
    LocalPc
}
