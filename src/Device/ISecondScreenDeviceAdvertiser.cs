using Windows.Foundation;

namespace Quavilor.SecondScreen.Device;

/// <summary>
/// Device 광고를 수행하는 인터페이스
/// </summary>
public interface ISecondScreenDeviceAdvertiser
{
    /// <summary>
    /// Connection request event handler.
    /// </summary>
    event TypedEventHandler<ISecondScreenDeviceAdvertiser, ConnectionRequestReceivedEventArgs> ConnectionRequestReceived;

    /// <summary>
    /// 광고를 시작한다.
    /// </summary>
    void Start();

    /// <summary>
    /// 광고를 종료한다.
    /// </summary>
    void Stop();
}
