/*
 * Builds the CMD_LIFETIMEINFO command for one LifetimeItemType, which either reads that item or
 * clears it when isReset is true. The payload is the command type followed by the item type, and
 * ToString logs both.
 */
using Zalrevel.Helpers;
using Zalrevel.Usb.Messages.CommunicationObjects.Enums;

namespace Zalrevel.Usb.Messages.Commands
{
    public sealed class CmdLifetimeInfo : CommandMessage
    {
        public override MessageId MessageId => MessageId.CMD_LIFETIMEINFO;

        public CmdLifetimeInfo(LifetimeItemType lifetimeItemType, bool isReset = false)
        {
            LifetimeItemType = lifetimeItemType;
            // new CmdLifetimeInfo(item) reads; new CmdLifetimeInfo(item, true) clears.
            CommandType = isReset
                ? CommandTypeReadOrClear.Clear
                : CommandTypeReadOrClear.Read;
        }

        public CommandTypeReadOrClear CommandType { get; }

        public override byte[] Parameters => new ByteArrayBuilder()
            .Append(CommandType)
            .Append(LifetimeItemType)
            .ToByteArray();

        public LifetimeItemType LifetimeItemType { get; }

        /// <summary>
        /// Accepts CONFIG and ERROR as well, which is wider than most commands here.
        /// </summary>
        public override DeviceState[] ManikinStatesFilter => new[]
        {
            DeviceState.IDLE,
            DeviceState.CONFIG,
            DeviceState.OPER,
            DeviceState.STANDALONE,
            DeviceState.ERROR,
        };

        public override string ToString() => $"{base.ToString()} | {CommandType} | {LifetimeItemType}";
    }
}
