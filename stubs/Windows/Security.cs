// Stand-ins for WinRT's Windows.Security.Cryptography.CryptographicBuffer (hex encoding) and
// Windows.Security.ExchangeActiveSyncProvisioning.EasClientDeviceInformation (the machine's identity, read from
// Machine each time it is asked).
using System;
using System.Runtime.InteropServices.WindowsRuntime;
using Quavilor.SecondScreen.Stubs;
using Windows.Storage.Streams;

namespace Windows.Security.Cryptography
{
    public static class CryptographicBuffer
    {
        public static string EncodeToHexString(IBuffer buffer)
        {
            return Convert.ToHexStringLower(buffer.ToArray());
        }
    }
}

namespace Windows.Security.ExchangeActiveSyncProvisioning
{
    /// <summary>
    /// Offers only three identity properties, whereas WinRT's class also has Id, OperatingSystem
    /// and SystemSku.
    /// </summary>
    public class EasClientDeviceInformation
    {
        public string FriendlyName
        {
            get { return Machine.FriendlyName; }
        }

        public string SystemManufacturer
        {
            get { return Machine.SystemManufacturer; }
        }

        public string SystemProductName
        {
            get { return Machine.SystemProductName; }
        }
    }
}
