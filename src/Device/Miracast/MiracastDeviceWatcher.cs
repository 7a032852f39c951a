/*
 * Finds Miracast-capable Wi-Fi Direct endpoints through a platform device watcher and turns each
 * one into a SecondScreenDevice raised through the base class events. The base constructor builds
 * the watcher from the selector and property list. Start attaches the Added, Updated and Removed
 * handlers and then starts the watcher. On Added, an optional filter reads the model-name property
 * and the vendor information elements: it keeps only one model name and drops endpoints carrying a
 * specific device value. The elements are then scanned again to flag USB support. Updated forwards
 * only display-name changes, and Removed forwards every removal.
 */
using Quavilor.SecondScreen.Diagnostics;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Text;
using Windows.Devices.Enumeration;
using Windows.Devices.WiFiDirect;
using Windows.Foundation;
using Windows.Security.Cryptography;
using Windows.Storage.Streams;

namespace Quavilor.SecondScreen.Device.Miracast
{
    public class MiracastDeviceWatcher : SecondScreenDeviceWatcher
    {
        /// <summary>
        /// Extra properties the enumeration is asked to return with each endpoint; the model-name
        /// check and the information-element readers below take their input from these.
        /// </summary>
        private static readonly string[] PropertyKeys = new string[] {
        InformationElementsProperty,    // Wifi informative element
        ModelNameProperty,              //  device model name
    };
        /// <summary>
        /// Query passed to the watcher: endpoints of one object type and protocol whose Wi-Fi
        /// Direct service list contains Miracast, since :~= is a contains match in the query
        /// syntax.
        /// </summary>
        private const string MiracastSelector = "System.Devices.DevObjectType:=5" +
                                            " AND System.Devices.Aep.ProtocolId:=\"{0407d24e-53de-4c9a-9ba1-9ced54641188}\"" +
                                            " AND System.Devices.WiFiDirect.Services:~=\"Miracast\"";

        private const string InformationElementsProperty = "System.Devices.WiFiDirect.InformationElements";
        private const string ItemNameDisplayProperty = "System.ItemNameDisplay";
        private const string ModelNameProperty = "System.Devices.Aep.ModelName"; //  device model name propery

        /// <summary>
        /// Three-byte vendor prefixes compared byte by byte against each element's Oui; GetOuiName
        /// also maps them to labels for logging.
        /// </summary>
        private readonly byte[] WiFiAllianceOui = new byte[] { 0x50, 0x6f, 0x9a };  //  OUI of Wifi alliance
        private readonly byte[] MicrosoftOui = new byte[] { 0x0, 0x50, 0xF2 };
        private readonly byte[] QuavilorOui = new byte[] { 0x0, 0x00, 0xF0 };

        /// <summary>
        /// Element types checked together with the prefixes: the first applies to the USB test and
        /// the second to the device-value test.
        /// </summary>
        private readonly byte MsMiceOuiType = 0x04;
        private readonly byte QuavilorDeviceOuiType = 0x0F;

        /// <summary>
        /// Compared for exact equality with a whole element value in IsVstDevice.
        /// </summary>
        private readonly byte[] VstDeviceValue = new byte[] { 0x00, 0x02, 0x32, 0x00 };
        private readonly byte[] GalaxyTabDeviceValue = new byte[] { 0x00, 0x02, 0x02, 0x00 };
        private readonly byte[] GalaxyPhoneDeviceValue = new byte[] { 0x00, 0x02, 0x01, 0x00 };

        /// <summary>
        /// Searched for as a contiguous run inside an element value by IsUsbSupported, so the value
        /// may carry other bytes around it.
        /// </summary>
        private readonly byte[] UsbSupportedDeviceValue = new byte[] { 0x20, 0x05, 0x00, 0x09, 0x31, 0x32, 0x37, 0x2E, 0x30, 0x2E, 0x30, 0x2E, 0x31 };

        /// <summary>
        /// When true, Added drops every endpoint that fails the model-name check or matches the
        /// device value; when false, every endpoint is passed on.
        /// </summary>
        private bool isOnlyGalaxyTabRequired;

        /// <summary>
        /// The only way to get an instance, since the constructor is private.
        /// </summary>
        public static ISecondScreenDeviceWatcher CreateWatcher(bool isOnlyGalaxyTabRequired)
        {
            return new MiracastDeviceWatcher(isOnlyGalaxyTabRequired);
        }

        /// <summary>
        /// Asks for association endpoints, so the watcher reports Wi-Fi Direct endpoints together
        /// with the requested properties.
        /// </summary>
        private MiracastDeviceWatcher(bool isOnlyGalaxyTabRequired) : base(MiracastSelector, PropertyKeys, DeviceInformationKind.AssociationEndpoint)
        {
            this.isOnlyGalaxyTabRequired = isOnlyGalaxyTabRequired;
        }

        public override void Start()
        {
            // Removing before adding keeps exactly one subscription per handler when Start is
            // called more than once; with a null watcher nothing is attached and base.Start does
            // nothing.
            if (DeviceWatcher != null)
            {
                DeviceWatcher.Added -= DeviceWatcher_Added;
                DeviceWatcher.Updated -= DeviceWatcher_Updated;
                DeviceWatcher.Removed -= DeviceWatcher_Removed;
                DeviceWatcher.Added += DeviceWatcher_Added;
                DeviceWatcher.Updated += DeviceWatcher_Updated;
                DeviceWatcher.Removed += DeviceWatcher_Removed;
            }

            // Handlers are attached before starting so that the first reported endpoints reach
            // them.
            base.Start();
        }

        private void DeviceWatcher_Added(DeviceWatcher sender, DeviceInformation args)
        {
            Log.Write("(+) Id = " + Log.MaskString(args.Id) + ", Name = " + Log.MaskString(args.Name));

            // The endpoint must carry the expected model name and must not carry the device-value
            // element; either failure returns without raising Added. Example: a matching model
            // name plus an element equal to VstDeviceValue is dropped.
            if (isOnlyGalaxyTabRequired == true)
            {
                if (IsQuavilorMobile(args) == false)
                {
                    return;
                }

                if (IsVstDevice(args) == true)
                {
                    return;
                }
            }

            SecondScreenDevice device = new SecondScreenDevice(args, SecondScreenConnectionType.Miracast);
            // Computed for every endpoint that gets this far, whatever the filter setting.
            device.IsUsbSupported = IsUsbSupported(args);

            OnAdded(this, device);
        }

        private void DeviceWatcher_Updated(DeviceWatcher sender, DeviceInformationUpdate args)
        {
            Log.Write("(+) Id = " + Log.MaskString(args.Id));
            // Updates arrive for many property changes, but only a non-empty string display name
            // leads to OnUpdated; changes to other properties alone are logged and dropped.
            if (args.Properties == null)
            {
                return;
            }

            foreach (KeyValuePair<string, object> pair in args.Properties)
            {
                Log.Write(string.Format("Property Key = {0}, Value = {1}", pair.Key, pair.Value));
            }

            if (!args.Properties.ContainsKey(ItemNameDisplayProperty))
            {
                return;
            }

            // A value that is not a string becomes null through as, and the next check then drops
            // it.
            string name = args.Properties[ItemNameDisplayProperty] as string;

            if (string.IsNullOrEmpty(name))
            {
                return;
            }

            OnUpdated(this, new SecondScreenDeviceUpdate(args.Id, name, SecondScreenConnectionType.Miracast));
        }

        private void DeviceWatcher_Removed(DeviceWatcher sender, DeviceInformationUpdate args)
        {
            Log.Write("(+) Id = " + args.Id);

            // Removals are not filtered, so listeners may receive removals for endpoints that
            // Added never passed on.
            OnRemoved(this, new SecondScreenDeviceUpdate(args, SecondScreenConnectionType.Miracast));
        }

        private bool IsVstDevice(DeviceInformation deviceInformation)
        {
            bool isVstDevice = false;

            // Null means the elements could not be read, and it is treated as no match.
            IList<WiFiDirectInformationElement> informationElements = GetWiFiDirectInformationElement(deviceInformation);
            if (informationElements == null)
            {
                return false;
            }

            // Stops at the first matching element, so the result is true if any element matches.
            foreach (WiFiDirectInformationElement informationElement in informationElements)
            {
                if (IsVstDevice(informationElement) == true)
                {
                    isVstDevice = true;
                    break;
                }
            }

            Log.Write("isVstDevice = " + isVstDevice);

            return isVstDevice;
        }

        /// <summary>
        /// For the three known prefixes, logs the element type, the value reduced to the letters
        /// and digits of its UTF-8 decoding, and the raw value bytes; for any other prefix it logs
        /// only the raw prefix bytes.
        /// </summary>
        private void WriteInformationElementsLog(DeviceInformation deviceInformation)
        {
            IList<WiFiDirectInformationElement> informationElements = GetWiFiDirectInformationElement(deviceInformation);

            foreach (WiFiDirectInformationElement informationElement in informationElements)
            {
                string ouiName = GetOuiName(informationElement);
                if (ouiName == "Microsoft" || ouiName == "Wi-Fi Alliance" || ouiName == "Quavilor")
                {
                    byte ouitype = informationElement.OuiType;
                    byte[] value = informationElement.Value.ToArray();
                    string valueStr = new string(Encoding.UTF8.GetString(value).Where(c => char.IsLetterOrDigit(c)).ToArray());

                    Log.Write(string.Format("OUI = {0}, OUI Type = {1}, value = {2}", ouiName, ouitype, valueStr));
                    Log.WriteBytes(value, 0, value.Length);
                }
                else
                {
                    byte[] oui = informationElement.Oui.ToArray();
                    Log.Write("Other OUI");
                    Log.WriteBytes(oui, 0, oui.Length);
                }

            }
        }

        private bool IsQuavilorMobile(DeviceInformation deviceInformation)
        {
            string modelName;
            object name;
            // TryGetValue leaves name null when the property is absent, and a null or non-string
            // value never equals the literal, so the result is false; the comparison is exact and
            // case-sensitive.
            deviceInformation.Properties.TryGetValue(ModelNameProperty, out name);
            modelName = name as string;

            Log.Write("modelName = " + modelName);

            if (modelName == "QUAVILOR_MOBILE")
            {
                return true;
            }

            return false;
        }


        private bool IsUsbSupported(DeviceInformation deviceInformation)
        {
            bool isUsbSupported = false;

            IList<WiFiDirectInformationElement> informationElements = GetWiFiDirectInformationElement(deviceInformation);
            if (informationElements == null)
            {
                return false;
            }

            // True as soon as one element passes all three checks in the element overload.
            foreach (WiFiDirectInformationElement informationElement in informationElements)
            {
                if (IsUsbSupported(informationElement) == true)
                {
                    isUsbSupported = true;
                    break;
                }
            }
            Log.Write("isUsbSupported = " + isUsbSupported);

            return isUsbSupported;
        }

        private bool IsUsbSupported(WiFiDirectInformationElement informationElement)
        {
            byte[] oui = informationElement.Oui.ToArray();

            if (!Enumerable.SequenceEqual(oui, MicrosoftOui))
            {
                return false;
            }

            if (informationElement.OuiType != MsMiceOuiType)
            {
                return false;
            }

            // Both arrays become dash-separated hex such as 20-05-00, with two digits and a dash
            // per byte, so Contains can only line up on byte boundaries. Example: a value of 0xAA
            // followed by the pattern gives AA-20-05-…, which contains the pattern string.
            string value = BitConverter.ToString(informationElement.Value.ToArray());
            string udv = BitConverter.ToString(UsbSupportedDeviceValue);
            if (!value.Contains(udv))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Reading the elements can throw; any exception is logged and turned into null, so callers
        /// see it as no elements.
        /// </summary>
        private IList<WiFiDirectInformationElement> GetWiFiDirectInformationElement(DeviceInformation deviceInformation)
        {
            try
            {
                return WiFiDirectInformationElement.CreateFromDeviceInformation(deviceInformation);
            }
            catch (Exception e)
            {
                Log.Write("Exception : " + e.Message);
            }
            return null;
        }

        /// <summary>
        /// Starts from the hex form of the prefix; e.g. bytes 0x12 0x34 0x56 stay as 123456, while
        /// bytes 0x50 0x6f 0x9a are replaced by the Wi-Fi Alliance label.
        /// </summary>
        private string GetOuiName(WiFiDirectInformationElement informationElement)
        {
            byte[] oui = informationElement.Oui.ToArray();
            string ouiName = CryptographicBuffer.EncodeToHexString(informationElement.Oui);

            if (Enumerable.SequenceEqual(oui, MicrosoftOui))
            {
                ouiName = "Microsoft";
            }
            else if (Enumerable.SequenceEqual(oui, WiFiAllianceOui))
            {
                ouiName = "Wi-Fi Alliance";
            }
            else if (Enumerable.SequenceEqual(oui, QuavilorOui))
            {
                ouiName = "Quavilor";
            }
            return ouiName;
        }

        private bool IsVstDevice(WiFiDirectInformationElement informationElement)
        {
            byte[] oui = informationElement.Oui.ToArray();

            if (!Enumerable.SequenceEqual(oui, QuavilorOui))
            {
                return false;
            }

            if (informationElement.OuiType != QuavilorDeviceOuiType)
            {
                return false;
            }

            // Unlike the USB test, the whole value must equal the four-byte pattern, so a longer
            // value containing it does not match.
            if (Enumerable.SequenceEqual(informationElement.Value.ToArray(), VstDeviceValue))
            {
                Log.WriteBytes(informationElement.Value.ToArray(), 0, (int)informationElement.Value.Length);
                return true;
            }
            return false;
        }
    }
}
