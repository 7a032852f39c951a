/*
 * Pairs the sending device with the parsed CheckPackageResponse, as McfManager passes them to
 * CheckPackageResponseReceived handlers, so a handler knows whose package version arrived.
 */
using Quavilor.SecondScreen.MCF.Message;

namespace Quavilor.SecondScreen.MCF
{
    public class CheckPackageResponseReceivedEventArgs
    {
        public CheckPackageResponseReceivedEventArgs(McfDevice device, CheckPackageResponse packageResponse)
        {
            Device = device;
            PackageResponse = packageResponse;
        }

        public McfDevice Device { get; private set; }
        public CheckPackageResponse PackageResponse { get; private set; }
    }
}
