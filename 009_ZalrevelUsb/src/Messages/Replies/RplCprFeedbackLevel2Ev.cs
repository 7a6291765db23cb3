using Zalrevel.Helpers;
using Zalrevel.Usb.Messages.CommunicationObjects.Enums;

namespace Zalrevel.Usb.Messages.Replies
{
    /// <summary>
    /// Whether the feedback turns on or off, then which feedback it is.
    /// </summary>
    public sealed class RplCprFeedbackLevel2Ev : ReplyMessage
    {
        public bool FeedbackEnabled => Parameters.ToBoolean(0);

        public CprFeedbackLevel2 Level2Parameter => Parameters.ToEnum<CprFeedbackLevel2>(1);

        public override string ToString() => $"{base.ToString()} | {Level2Parameter} | FeedbackEnabled={FeedbackEnabled}";
    }
}
