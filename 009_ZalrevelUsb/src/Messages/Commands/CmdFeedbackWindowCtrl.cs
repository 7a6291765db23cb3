/*
 * Builds the command that switches the feedback window on or off. The FeedbackWindowState from the
 * constructor is the whole parameter payload.
 */
using System;
using Zalrevel.Usb.Messages.CommunicationObjects.Enums;

namespace Zalrevel.Usb.Messages.Commands
{
    public sealed class CmdFeedbackWindowCtrl : CommandMessage
    {
        public CmdFeedbackWindowCtrl(FeedbackWindowState feedbackWindowState)
            => FeedbackWindowState = feedbackWindowState;

        public override MessageId MessageId => MessageId.CMD_FEEDBACK_WINDOW_CTRL;

        public override DeviceState[] ManikinStatesFilter => new[] {DeviceState.IDLE, DeviceState.OPER, DeviceState.STANDALONE};

        public override byte[] Parameters => new Zalrevel.Helpers.ByteArrayBuilder().Append(FeedbackWindowState).ToByteArray();

        public FeedbackWindowState FeedbackWindowState { get; }

        public override string ToString()
        {
            switch (FeedbackWindowState)
            {
                // The text ties Off to allowing feedback-level-3 events from the manikin and On to
                // prohibiting them.
                case FeedbackWindowState.Off: return $"{base.ToString()} | Allow feedback-level-3 events to be sent from the MANIKIN";
                case FeedbackWindowState.On : return $"{base.ToString()} | Prohibit feedback-level-3 events to be sent from the MANIKIN";
            }

            // Reached for any state besides Off and On, so ToString throws for such values.
            throw new ArgumentOutOfRangeException();
        }
    }
}
