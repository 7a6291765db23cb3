/*
 * Builds a command whose payload is only the given WiFiReservedState, with no Read or Modify type
 * field.
 */
using Zalrevel.Helpers;
using Zalrevel.Usb.Abstraction;
using Zalrevel.Usb.Constants.Enums;
using Zalrevel.Usb.Messages.CommunicationObjects.Enums;

namespace Zalrevel.Usb.Messages.Commands
{
    public sealed class CmdWifiMarkAsReserved : CommandMessage
    {
        public override MessageId MessageId => MessageId.CMD_WIFI_MARK_AS_RESERVED;

        /// <summary>
        /// This is the only constructor, so every instance carries an explicit state.
        /// </summary>
        public CmdWifiMarkAsReserved(WiFiReservedState wiFiReservedState)
        {
            WiFiReservedState = wiFiReservedState;
        }

        public WiFiReservedState WiFiReservedState { get; }

        public override DeviceState[] ManikinStatesFilter => new[] { DeviceState.IDLE, DeviceState.OPER, DeviceState.STANDALONE };

        /// <summary>
        /// Recomputed on each access; unlike the other Wi-Fi commands, this one has no read form.
        /// </summary>
        public override byte[] Parameters => new ByteArrayBuilder()
            .Append(WiFiReservedState)
            .ToByteArray();

        public override string ToString() => $"{base.ToString()} | {WiFiReservedState}";
    }
}
