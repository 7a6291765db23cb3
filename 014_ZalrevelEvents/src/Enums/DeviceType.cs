namespace Zalrevel.Events.Models.Enums
{
    /// <summary>
    /// Kind of device the application runs on.
    /// </summary>
    public enum DeviceType
    {
        Pc,
        SmartPhone,
        Tablet,
        Tv,
        Watch
    }
}
