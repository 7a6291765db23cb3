using Zalrevel.Helpers.Logging;

namespace Zalrevel.Usb.Abstraction
{
    /// <summary>
    /// Marker interface that adds no members beyond ILoggableObject.
    /// </summary>
    public interface IScanner : ILoggableObject
    {
    }
}
