/*
 * Pairs the sending device with the parsed StartIntent, as McfManager passes them to
 * StartIntentReceived handlers.
 */
using Quavilor.SecondScreen.MCF.Message;

namespace Quavilor.SecondScreen.MCF
{
    public class StartIntentReceivedEventArgs
    {
        public StartIntentReceivedEventArgs(McfDevice device, StartIntent request)
        {
            Device = device;
            Request = request;
        }

        public McfDevice Device { get; private set; }
        public StartIntent Request { get; private set; }
    }
}
