/*
 * Pairs the device a CheckPackageRequest came from with the parsed request, as McfManager passes
 * them to CheckPackageRequestReceived handlers.
 */
using Quavilor.SecondScreen.MCF.Message;

namespace Quavilor.SecondScreen.MCF
{
    public class CheckPackageRequestReceivedEventArgs
    {
        public CheckPackageRequestReceivedEventArgs(McfDevice device, CheckPackageRequest request)
        {
            Device = device;
            Request = request;
        }

        public McfDevice Device { get; private set; }
        public CheckPackageRequest Request { get; private set; }
    }
}
