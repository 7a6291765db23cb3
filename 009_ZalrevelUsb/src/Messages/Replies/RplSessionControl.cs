/*
 * Decodes three one-byte enums from bytes 0, 1 and 2: the received session command, its execution
 * result and the session state. ToString shows all three pipe-separated after the base text.
 */
using Zalrevel.Helpers;
using Zalrevel.Usb.Messages.CommunicationObjects.Enums;

namespace Zalrevel.Usb.Messages.Replies {
    public sealed class RplSessionControl : ReplyMessage {
        public SessionCommand ReceivedCommand => Parameters.ToEnum<SessionCommand>(0);
        public SessionCommandExecutionResult ExecutionResult => Parameters.ToEnum<SessionCommandExecutionResult>(1);
        public SessionCommandSessionState IsSessionStopped => Parameters.ToEnum<SessionCommandSessionState>(2);

        public override string ToString() {
            return $"{base.ToString()} | {ReceivedCommand} | {ExecutionResult} | {IsSessionStopped}";
        }
    }
}
