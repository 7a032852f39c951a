/*
 * Holds what McfManager keeps of a remote MCF device: its id, display name, parsed type and model,
 * all set once at construction.
 */
namespace Quavilor.SecondScreen.MCF
{
    public class McfDevice
    {
        public McfDevice(string deviceId, string displayName, McfDeviceType deviceType, string modelName)
        {
            DeviceId = deviceId;
            DisplayName = displayName;
            DeviceType = deviceType;
            // A null model becomes an empty string, so ModelName is never null; the other values
            // are kept as given, nulls included.
            ModelName = modelName ?? string.Empty;
        }

        public string DeviceId { get; private set; }
        public string DisplayName { get; private set; }
        public McfDeviceType DeviceType { get; private set; }
        public string ModelName { get; private set; }
    }
}
