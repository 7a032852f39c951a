/*
 * Entry in the stored GalaxyTabDevices list: a device id with the IsOneUI5OrHigher and
 * HasSecondScreenPackage flags, both false until set.
 */
namespace Quavilor.SecondScreen.Settings
{
    public class GalaxyTabDevice
    {
        public GalaxyTabDevice(string deviceId)
        {
            DeviceId = deviceId;
        }

        public string DeviceId { get; private set; }
        public bool IsOneUI5OrHigher { get; set; }
        public bool HasSecondScreenPackage { get; set; }
    }
}
