// Stand-in for WinRT's Windows.Devices.WiFiDirect: reads the vendor-specific information elements (id 0xDD: OUI,
// OUI type, value) out of a device's System.Devices.WiFiDirect.InformationElements bytes.
using System.Collections.Generic;
using Windows.Devices.Enumeration;
using Windows.Storage.Streams;

namespace Windows.Devices.WiFiDirect
{
    /// <summary>
    /// Its Oui, OuiType and Value have private setters and it has no public constructor or
    /// CreateFromBuffer, unlike WinRT's WiFiDirectInformationElement, whose elements can also be
    /// built and set.
    /// </summary>
    public class WiFiDirectInformationElement
    {
        private const byte VendorSpecificElementId = 0xDD;

        public IBuffer Oui { get; private set; }
        public byte OuiType { get; private set; }
        public IBuffer Value { get; private set; }

        public static IList<WiFiDirectInformationElement> CreateFromDeviceInformation(DeviceInformation deviceInformation)
        {
            byte[] bytes = (byte[])deviceInformation.Properties["System.Devices.WiFiDirect.InformationElements"];
            List<WiFiDirectInformationElement> elements = new List<WiFiDirectInformationElement>();

            for (int i = 0; i + 1 < bytes.Length; i += 2 + bytes[i + 1])
            {
                if (bytes[i] == VendorSpecificElementId && bytes[i + 1] >= 4)
                {
                    elements.Add(new WiFiDirectInformationElement
                    {
                        Oui = new ByteBuffer(bytes[(i + 2)..(i + 5)]),
                        OuiType = bytes[i + 5],
                        Value = new ByteBuffer(bytes[(i + 6)..(i + 2 + bytes[i + 1])]),
                    });
                }
            }
            return elements;
        }
    }
}
