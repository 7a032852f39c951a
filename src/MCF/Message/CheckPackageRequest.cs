namespace Quavilor.SecondScreen.MCF.Message
{
    /// <summary>
    /// Asks a device for the version of a package installed on it.
    /// </summary>
    public class CheckPackageRequest
    {
        public CheckPackageRequest(string package)
        {
            Package = package;
        }

        public string Package { get; private set; }
    }
}
