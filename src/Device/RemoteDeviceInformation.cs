/*
 * Finds the connected Miracast sink through Windows device enumeration. It first locates a present
 * display device whose System.Devices.Parent ends in "Miracast". That parent string is then either
 * rewritten into an ID or matched against present Miracast devices to get a name. When nothing is
 * found, both public methods return an empty string.
 */
using System;
using Windows.Devices.Enumeration;
using System.Threading.Tasks;
using System.Linq;
using Quavilor.SecondScreen.Diagnostics;

namespace Quavilor.SecondScreen.Device
{
    public class RemoteDeviceInformation
    {
        private static readonly string ParentPropertyKey = "System.Devices.Parent";

        private static readonly string ConnectedDisplayInterfaceAqsFilter =
            "System.Devices.DeviceInstanceId:~=DISPLAY AND System.Devices.Present:=System.StructuredQueryType.Boolean#True";
        private static readonly string MiracastInterfaceAqsFilter =
            "System.Devices.DeviceInstanceId:~=MIRACAST AND System.Devices.Present:=System.StructuredQueryType.Boolean#True";

        public static async Task<string> GetRemoteDeviceId()
        {
            string parentName = await GetRemoteDeviceParentName();
            // E.g. parent SWD\X\Y#Miracast loses "SWD\" and "#Miracast" to become X\Y, then
            // backslashes become '#', giving X#Y.
            string id = parentName.Replace("SWD\\", "").Replace("#Miracast", "").Replace("\\", "#");
            Log.Write("id = " + Log.MaskString(id));
            return id;
        }

        public static async Task<string> GetRemoteDeviceName()
        {
            Log.Write("(+)");
            string parentName = await GetRemoteDeviceParentName();
            // The Miracast device whose Id equals the parent string supplies the name; if none has
            // that Id, an empty string is returned.
            DeviceInformation device = (await DeviceInformation.FindAllAsync(MiracastInterfaceAqsFilter, null, DeviceInformationKind.Device)).FirstOrDefault(x => (x.Id == parentName));
            if (device == null)
            {
                return string.Empty;
            }
            Log.Write("Name = " + device.Name);
            return device.Name;
        }

        private static async Task<string> GetRemoteDeviceParentName()
        {
            Log.Write("(+)");
            // The parent property is requested explicitly so it is filled in each result's
            // Properties for GetParentName.
            DeviceInformation device = (await DeviceInformation.FindAllAsync(ConnectedDisplayInterfaceAqsFilter, new string[] { ParentPropertyKey }, DeviceInformationKind.Device))
                        .FirstOrDefault(x => GetParentName(x).EndsWith("Miracast"));
            if(device == null)
            {
                return string.Empty;
            }

            string parentName = GetParentName(device);
            Log.Write("parentName = " + parentName);
            return parentName;
        }

        private static string GetParentName(DeviceInformation device)
        {
            object parentName = null;

            // A null device, a missing property or an empty value all map to an empty string, so
            // EndsWith above never receives null.
            if (device?.Properties.TryGetValue(ParentPropertyKey, out parentName) == true)
            {
                string parentNameStr = (string)parentName;
                if (!string.IsNullOrEmpty(parentNameStr))
                {
                    return parentNameStr;
                }
            }

            return string.Empty;
        }
    }
}
