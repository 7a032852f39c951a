/*
 * Describes a change to a second-screen device, wrapping either a Windows update record or a plain
 * ID and name.
 */
using Windows.Devices.Enumeration;

namespace Quavilor.SecondScreen.Device
{
    public class SecondScreenDeviceUpdate
    {
        /// <summary>
        /// The update must be non-null because its Id is read; Name is left null on this path.
        /// </summary>
        public SecondScreenDeviceUpdate(DeviceInformationUpdate deviceInformationUpdate, SecondScreenConnectionType type)
        {
            Type = type;
            Id = deviceInformationUpdate.Id;
            DeviceInformationUpdate = deviceInformationUpdate;
        }

        public SecondScreenDeviceUpdate(string id, string name, SecondScreenConnectionType type)
        {
            Id = id;
            Name = name;
            Type = type;
        }

        public string Id { get; set; }
        public string Name { get; set; }
        public SecondScreenConnectionType Type { get; set;}
        public DeviceInformationUpdate DeviceInformationUpdate { get; set; }
	}
}
