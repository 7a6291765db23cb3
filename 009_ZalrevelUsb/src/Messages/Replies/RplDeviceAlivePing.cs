using Zalrevel.Helpers;
using Zalrevel.Usb.Constants.Enums;
using Zalrevel.Usb.Messages.CommunicationObjects.Enums;

namespace Zalrevel.Usb.Messages.Replies
{
    /// <summary>
    /// The device's state, its battery capacity in percent and its battery status.
    /// </summary>
    public sealed class RplDeviceAlivePing : ReplyMessage
    {
        public DeviceState DeviceState => Parameters.ToEnum<DeviceState>(0);

        public byte BatteryCapacity => Parameters.ToByte(1);

        public BatteryStatus BatteryStatus => Parameters.ToEnum<BatteryStatus>(2);

        public override string ToString() => $"{base.ToString()} | {DeviceState} | {BatteryCapacity}% | {BatteryStatus}";
    }
}
