/*
 * Shape of the JSON object that StartIntent.GetExtraData parses from its ExtraData string.
 */
namespace Quavilor.SecondScreen.MCF.Message
{
    public class StartIntentExtraData
    {
        public string Type { get; set; }
        public string DeviceId { get; set; }
        public string DeviceName { get; set; }
    }
}
