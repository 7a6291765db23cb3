/*
 * Builds the CMD_REQ_CPR_STATS request for one SessionStatsType, and that type is the whole
 * payload. ToString adds the type to the base text for logging.
 */
using Zalrevel.Helpers;
using Zalrevel.Usb.Messages.CommunicationObjects.Enums;

namespace Zalrevel.Usb.Messages.Commands
{
    public sealed class CmdReqCprStats : CommandMessage
    {
        public override MessageId MessageId => MessageId.CMD_REQ_CPR_STATS;

        public CmdReqCprStats(SessionStatsType sessionStatsType)
        {
            SessionStatsType = sessionStatsType;
        }

        public override DeviceState[] ManikinStatesFilter => new[]
        {
            DeviceState.IDLE,
            DeviceState.OPER,
            DeviceState.STANDALONE,
        };

        /// <summary>
        /// No command-type value precedes the stats type, unlike the read/modify commands beside
        /// it.
        /// </summary>
        public override byte[] Parameters => new ByteArrayBuilder()
            .Append(SessionStatsType)
            .ToByteArray();

        public SessionStatsType SessionStatsType { get; }

        public override string ToString() => $"{base.ToString()} | {SessionStatsType}";
    }
}
