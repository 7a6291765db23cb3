/*
 * Ties a connected device and its connection type to a generated id, a session id and the time
 * taken to connect.
 */
using SkillReporter.Core.Models.Devices;
using SkillReporter.Core.Models.Devices.Manikins;
using SkillReporter.Core.Models.Enums;

namespace SkillReporter.Core.Models
{
    public class DeviceModel
    {
        public ConnectionDeviceType ConnectionDeviceType { get; set; }
        public ZalrevelDevice Device { get; set; }
        public string GeneratedDeviceId { get; set; }
        public string SessionId { get; set; }
        public long TimeToConnectionInMs { get; set; }

        /// <summary>
        /// DeviceInfo and FirmwareInfo start as empty objects, so their nested values can be set
        /// without a null check unless a caller replaces them with null.
        /// </summary>
        public ManikinDeviceInfo DeviceInfo { get; set; } = new ManikinDeviceInfo();
        public ManikinFirmwareInfo FirmwareInfo { get; set; } = new ManikinFirmwareInfo();
    }
}
