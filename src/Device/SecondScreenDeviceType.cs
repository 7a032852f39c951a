/*
 * Lists the device kinds a watcher can target, with Unknwon as the zero default.
 */
namespace Quavilor.SecondScreen.Device;

public enum SecondScreenDeviceType
{
    Unknwon,

    Phone,

    Tablet,

    Watch,

    Tv,

    Pc,

    Projector,

    Monitor,

    Vst,
}
