/*
 * Event data carrying the identifier string and device object given at construction, both
 * read-only afterward.
 */
namespace Quavilor.SecondScreen.Device
{
    public sealed class ConnectionRequestReceivedEventArgs
    {
        public ConnectionRequestReceivedEventArgs(string mcfId, SecondScreenDevice device)
        {
            McfId = mcfId;
            Device = device;
        }

        public string McfId { get; private set; }
        public SecondScreenDevice Device { get; private set; }
    }
}
