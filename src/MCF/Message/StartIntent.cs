using System.Text.Json;

namespace Quavilor.SecondScreen.MCF.Message
{
    /// <summary>
    /// A device's intent to start a connection, its extra data a JSON object of its own.
    /// </summary>
    public class StartIntent
    {
        public string ExtraData { get; set; }

        public StartIntentExtraData GetExtraData()
        {
            if (string.IsNullOrEmpty(ExtraData))
            {
                return null;
            }

            return JsonSerializer.Deserialize<StartIntentExtraData>(ExtraData, JsonSerializerOptions.Web);
        }
    }
}
