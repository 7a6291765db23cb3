/*
 * Builds the command that reads or sets whether virtual CPR is enabled, with the same Read and
 * Modify split as the configuration command.
 */
using System;
using Zalrevel.Helpers;
using Zalrevel.Usb.Abstraction;
using Zalrevel.Usb.Constants.Enums;
using Zalrevel.Usb.Messages.CommunicationObjects.Enums;

namespace Zalrevel.Usb.Messages.Commands
{
    public sealed class CmdVirtualCprCtrl : CommandMessage
    {
        public override MessageId MessageId => MessageId.CMD_VIRTUAL_CPR_CTRL;

        /// <summary>
        /// Leaves CommandType at its enum default and IsEnabled false.
        /// </summary>
        public CmdVirtualCprCtrl()
        {
        }

        public CmdVirtualCprCtrl(bool isEnabled)
        {
            IsEnabled = isEnabled;

            CommandType = CommandTypeReadOrModify.Modify;
        }

        public CommandTypeReadOrModify CommandType { get; }
        /// <summary>
        /// Read sends only CommandType; every other value appends IsEnabled after it.
        /// </summary>
        public override byte[] Parameters => CommandType switch
        {
            CommandTypeReadOrModify.Read => new ByteArrayBuilder()
                .Append(CommandType)
                .ToByteArray(),

            _ => new ByteArrayBuilder()
                .Append(CommandType)
                .Append(IsEnabled)
                .ToByteArray()
        };

        public bool IsEnabled { get; }

        public override DeviceState[] ManikinStatesFilter => new[] { DeviceState.IDLE, DeviceState.OPER, DeviceState.STANDALONE };

        /// <summary>
        /// Values other than Read and Modify throw ArgumentOutOfRangeException, so logging such an
        /// instance fails.
        /// </summary>
        public override string ToString() => CommandType switch
        {
            CommandTypeReadOrModify.Read => $"{base.ToString()} | {CommandType}",
            CommandTypeReadOrModify.Modify => $"{base.ToString()} | {CommandType} | {IsEnabled}",
            _ => throw new ArgumentOutOfRangeException()
        };
    }
}
