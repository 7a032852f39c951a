// Stand-in for a Galaxy device in MCF range, as the MCF runtime describes it: it answers a CheckPackageRequest from
// the packages installed on it (at once, or when told to if it answers late), keeps every message it receives, and can
// send the PC a message while the PC advertises.
using System.Collections.Generic;
using System.Text.Json.Nodes;

namespace Quavilor.Mcf
{
    public class McfRemoteDevice
    {
        /// <param name="type">Phone, Tablet, Watch, Tv or VST.</param>
        public McfRemoteDevice(string id, string name, string type, string model)
        {
            Id = id;
            Name = name;
            Type = type;
            Model = model;
        }

        public string Id { get; private set; }
        public string Name { get; internal set; }
        public string Type { get; private set; }
        public string Model { get; private set; }

        /// <summary>
        /// The packages installed on the device and their versions.
        /// </summary>
        public Dictionary<string, long> Packages { get; } = new Dictionary<string, long>();

        public List<string> ReceivedMessages { get; } = new List<string>();

        /// <summary>
        /// While true, the device keeps its answers until SendAnswers.
        /// </summary>
        public bool AnswersLate { get; set; }

        private readonly List<string> keptAnswers = new List<string>();

        public void SendAnswers()
        {
            foreach (string answer in keptAnswers)
            {
                McfRuntime.Deliver(this, answer);
            }
            keptAnswers.Clear();
        }

        public void Send(string message)
        {
            if (McfRuntime.IsAdvertising)
            {
                McfRuntime.Deliver(this, message);
            }
        }

        internal void Receive(string message)
        {
            ReceivedMessages.Add(message);

            JsonNode request = JsonNode.Parse(message);
            if ((string)request["type"] != "CheckPackageRequest")
            {
                return;
            }

            string package = (string)request["package"];
            Packages.TryGetValue(package, out long version);
            string answer = new JsonObject { ["type"] = "CheckPackageResponse", ["package"] = package, ["version"] = version }.ToJsonString();
            if (AnswersLate)
            {
                keptAnswers.Add(answer);
                return;
            }
            McfRuntime.Deliver(this, answer);
        }
    }
}
