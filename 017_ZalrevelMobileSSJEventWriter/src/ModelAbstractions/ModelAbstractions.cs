using Zalrevel.Mobile.SSJEventWriter.SSJFileGenerator.Models.LifeTime;

namespace Zalrevel.Mobile.SSJEventWriter.SSJFileGenerator.ModelAbstractions.DeviceInfo
{
    /// <summary>
    /// Marker interfaces with no members; only the type is used.
    /// </summary>
    public interface IManikinInfo
    {
    }

    public interface IHardwareCanInfo
    {
    }
}

namespace Zalrevel.Mobile.SSJEventWriter.SSJFileGenerator.ModelAbstractions.LifeTimeData
{
    public interface ILifetimeData
    {
        CprStatistics CprStatistics { get; set; }
        DisposableBatteryStatistics DisposableBatteryStatistics { get; set; }
        RunTimeStatistics RunTimeStatistics { get; set; }
    }
}

namespace Zalrevel.Mobile.SSJEventWriter.SSJFileGenerator.ModelAbstractions.Events
{
    /// <summary>
    /// Empty markers let Events hold one list per kind; reading fields needs a cast to the concrete
    /// class.
    /// </summary>
    public interface ICompressionEvent
    {
    }

    public interface IVentilationEvent
    {
    }

    public interface IInactivityEvent
    {
    }
}
