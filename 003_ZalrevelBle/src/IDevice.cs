using System;
using System.Threading.Tasks;
using Zalrevel.Ble.Constants.Enums;

namespace Zalrevel.Ble
{
    /// <summary>
    /// The device identity, its type and the software revision it reports.
    /// </summary>
    public interface IDevice
    {
        string Id { get; }

        ZalrevelDeviceType DeviceType { get; }

        Version SoftwareRevision { get; }

        Task ReadSoftwareRevisionAsync();
    }
}
