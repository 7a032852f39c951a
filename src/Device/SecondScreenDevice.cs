/*
 * Holds the identity, name and connection type of a second-screen device, built either from a
 * Windows DeviceInformation record or from plain ID and name strings.
 */
using Windows.Devices.Enumeration;
using Windows.Devices.WiFiDirect;

namespace Quavilor.SecondScreen.Device
{
    public class SecondScreenDevice
    {
        public SecondScreenDevice(DeviceInformation deviceInformation, SecondScreenConnectionType connectionType)
        {
            ConnectionType = connectionType;

            // A null record still yields an object with the connection type set, but Id, Name and
            // DeviceInformation stay null.
            if (deviceInformation == null)
            {
                return;
            }

            Id = deviceInformation.Id;
            Name = deviceInformation.Name;
            DeviceInformation = deviceInformation;
        }

        public SecondScreenDevice(string id, string name, SecondScreenConnectionType connectionType)
        {
            Id = id;
            Name = name;
            ConnectionType = connectionType;
        }

        public string Id { get; private set; }
        public string Name { get; private set; }
        public SecondScreenConnectionType ConnectionType { get; private set; }
        public DeviceInformation DeviceInformation { get; private set; }
        /// <summary>
        /// The only property writable after construction.
        /// </summary>
        public bool IsUsbSupported { get; set; }
    }
}
