/*
 * Builds the CMD_USER_EVENT command, which carries a short event text. The constructor caps the
 * text at 64 characters, and Parameters sends it as ASCII followed by a '\0' terminator.
 */
using Zalrevel.Helpers;
using Zalrevel.Helpers.Logging;
using Zalrevel.Usb.Messages.CommunicationObjects.Enums;

namespace Zalrevel.Usb.Messages.Commands
{
    public sealed class CmdUserEvent : CommandMessage
    {
        public override MessageId MessageId => MessageId.CMD_USER_EVENT;

        /// <param name="eventText">Maximum length: 64 characters</param>
        public CmdUserEvent(string eventText)
        {
            // A null eventText throws here. A 70-character text logs "70 > 64" under "DeviceIO"
            // and leaves EventText empty instead of throwing.
            if (eventText.Length > 64)
            {
                this.Error($"String '{eventText}' is too long : {eventText.Length} > 64", "DeviceIO");
                EventText = "";
                return;
            }

            EventText = eventText;
        }

        /// <summary>
        /// The '\0' is appended after the ASCII text to mark where the string ends.
        /// </summary>
        public override byte[] Parameters => new ByteArrayBuilder()
            .AppendInAscii(EventText)
            .Append('\0')
            .ToByteArray();

        public string EventText { get; }

        public override DeviceState[] ManikinStatesFilter => new[]
        {
            DeviceState.IDLE,
            DeviceState.OPER,
            DeviceState.STANDALONE,
        };

        public override string ToString() => $"{base.ToString()} | {EventText}";
    }
}
