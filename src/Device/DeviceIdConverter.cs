/*
 * Derives short numeric ID strings from a Miracast identifier whose last 17 characters are a
 * colon-separated MAC address. Both public converters cut that address out, parse it into six
 * bytes and hash its lowercase hex text. The MCF path first transforms the bytes arithmetically,
 * while the P2P path hashes them as parsed. A zero hash, missing input and any logged exception
 * all produce an empty string, so callers cannot tell these cases apart.
 */
using System;
using System.Linq;
using System.Text;
using Quavilor.SecondScreen.Diagnostics;

namespace Quavilor.SecondScreen.Device
{
    public class DeviceIdConverter
    {
        /// <summary>
        /// Only its length, 17, is used: six two-digit hex octets joined by colons.
        /// </summary>
        private const string MacAddressSample = "FF:FF:FF:FF:FF:FF";

        public static string ConvertMiracastIdToMcfId(string miracastId)
        {
            Log.Write("(+) miracastId = " + Log.MaskString(miracastId));
            try
            {
                if (String.IsNullOrEmpty(miracastId))
                {
                    return string.Empty;
                }

                string wifiDirectMacAddress = GetWiFiDirectMacAddress(miracastId);
                byte[] bluetoothMacAddressBytes = GetBluetoothMacAddressBytes(wifiDirectMacAddress);
                return GetMacAddressHashCodeId(bluetoothMacAddressBytes);
            }
            catch (Exception e)
            {
                Log.Write("Exception : " + e.Message);
            }
            return string.Empty;
        }

        public static string ConvertMiracastIdToP2PId(string miracastId)
        {
            Log.Write("(+) miracastId = " + Log.MaskString(miracastId));
            try
            {
                if (String.IsNullOrEmpty(miracastId))
                {
                    return string.Empty;
                }

                string wifiDirectMacAddress = GetWiFiDirectMacAddress(miracastId);
                byte[] wifiDirectMacAddressBytes = GetMacAddressBytes(wifiDirectMacAddress);
                return GetMacAddressHashCodeId(wifiDirectMacAddressBytes);
            }
            catch (Exception e)
            {
                Log.Write("Exception : " + e.Message);
            }
            return string.Empty;
        }

        /// <summary>
        /// Zero doubles as the hash step's failure value, so an address whose text really hashes to
        /// zero also yields an empty string.
        /// </summary>
        public static string GetMacAddressHashCodeId(byte[] macAddressBytes)
        {
            int hashCode = GetMacAddressHashCode(macAddressBytes);
            if (hashCode == 0)
            {
                return String.Empty;
            }
            return hashCode.ToString();
        }

        private static int GetMacAddressHashCode(byte[] macAddressBytes)
        {
            int hashCode = 0;
            if (macAddressBytes == null)
            {
                return hashCode;
            }

            // The bytes are re-rendered as lowercase hex before hashing, so "AA:BB:…" and
            // "aa:bb:…" hash the same.
            string macAddress = GetMacAddress(macAddressBytes);
            hashCode = GetHashCode(macAddress);

            Log.Write("hashCode = " + Log.MaskString(hashCode.ToString()));
            return hashCode;
        }

        private static string GetWiFiDirectMacAddress(string wifiDirectId)
        {
            string wifiDirectMacAddress = string.Empty;
            if (wifiDirectId == null)
            {
                return wifiDirectMacAddress;
            }

            // An ID shorter than 17 characters gives an empty address; otherwise the tail is
            // taken, e.g. "name-aa:bb:cc:dd:ee:ff" yields "aa:bb:cc:dd:ee:ff".
            if (wifiDirectId.Length < MacAddressSample.Length)
            {
                return wifiDirectMacAddress;
            }

            wifiDirectMacAddress = wifiDirectId.Substring((wifiDirectId.Length - MacAddressSample.Length));
            return wifiDirectMacAddress;
        }

        private static byte[] GetBluetoothMacAddressBytes(string wifiDirectMacAddress)
        {
            // Any length other than 17, including null, returns null, which the hash step turns
            // into 0 and then an empty ID.
            if (wifiDirectMacAddress?.Length != MacAddressSample.Length)
            {
                return null;
            }

            return GetBluetoothMacAddressBytes(GetMacAddressBytes(wifiDirectMacAddress));
        }

        private static byte[] GetMacAddressBytes(string macAddress)
        {
            string[] octets = macAddress?.Split(':');
            byte[] macAddressBytes = new byte[6];

            // Null input leaves all six bytes zero, and fewer than six octets leave the rest zero;
            // more than six overrun the array and throw, which the public callers catch.
            for (int i = 0; i < octets?.Length; i++)
            {
                macAddressBytes[i] = Convert.ToByte(octets[i], 16);
            }

            return macAddressBytes;
        }

        private static string GetMacAddress(byte[] macAddressBytes)
        {
            return string.Join(":", macAddressBytes.Select(b => b.ToString("x2")).ToArray());
        }

        private static byte[] GetBluetoothMacAddressBytes(byte[] wifiDirectMacAddressBytes)
        {
            // Arrays shorter than six bytes pass through unchanged; otherwise the first six are
            // packed big-endian into a ulong, reduced by the fixed constant plus one, and turned
            // back into six bytes.
            if (wifiDirectMacAddressBytes != null && (wifiDirectMacAddressBytes.Length < 6))
            {
                return wifiDirectMacAddressBytes;
            }

            byte[] bluetoothMacAddressBytes = BitConverter.GetBytes(
                (((ulong)wifiDirectMacAddressBytes[0]) << 40) +
                (((ulong)wifiDirectMacAddressBytes[1]) << 32) +
                (((ulong)wifiDirectMacAddressBytes[2]) << 24) +
                (((ulong)wifiDirectMacAddressBytes[3]) << 16) +
                (((ulong)wifiDirectMacAddressBytes[4]) << 8) +
                ((ulong)wifiDirectMacAddressBytes[5]) - 2199023255552 - 1);

            // BitConverter follows machine byte order, so big-endian hosts are flipped to
            // little-endian first; keeping the low six bytes and reversing gives
            // most-significant-first order like the input.
            if (!BitConverter.IsLittleEndian)
            {
                Array.Reverse(bluetoothMacAddressBytes);
            }

            Array.Resize(ref bluetoothMacAddressBytes, 6);
            Array.Reverse(bluetoothMacAddressBytes);

            return bluetoothMacAddressBytes;
        }

        public static int GetHashCode(string macAddress)
        {
            if (String.IsNullOrEmpty(macAddress))
            {
                return 0;
            }

            int hashCode = 0;
            for (int i = 0; i < macAddress.Length; i++)
            {
                // Each character folds in as hash * 31 + char, wrapping on overflow in the default
                // unchecked context; e.g. "ab" gives 97 * 31 + 98 = 3105.
                hashCode = (hashCode * 31) + macAddress[i];
            }
            return hashCode;
        }
    }
}
