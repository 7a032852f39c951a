namespace Quavilor.SecondScreen.MCF
{
    /// <summary>
    /// Type of MCF devices, in the order and with the values of SecondScreenDeviceType.
    /// </summary>
    public enum McfDeviceType
    {
        Unknown,
        Phone,
        Tablet,
        Watch,
        Tv,
        Pc,
        Projector,
        Monitor,
        VST,
    }
}
