namespace Quavilor.SecondScreen.MCF.Message
{
    /// <summary>
    /// The version of a package as installed on the sender; 0 when it is not installed.
    /// </summary>
    public class CheckPackageResponse
    {
        public CheckPackageResponse(long version)
        {
            Version = version;
        }

        public string Package { get; set; }
        public long Version { get; private set; }
    }
}
