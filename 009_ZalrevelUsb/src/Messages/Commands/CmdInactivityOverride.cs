/*
 * Builds the command that reads or sets whether inactivity counting is allowed. The bool
 * constructor selects Modify, while the parameterless one leaves CommandType at its enum default
 * and AllowInactivityCounting false. Parameters appends the flag after the type for any type but
 * Read, and ToString shows the flag for Modify.
 */
using System;
using Zalrevel.Usb.Messages.CommunicationObjects.Enums;

namespace Zalrevel.Usb.Messages.Commands
{
    public sealed class CmdInactivityOverride : CommandMessage
    {
        // ReSharper disable once UnusedMember.Global
        public CmdInactivityOverride() {}

        public CmdInactivityOverride(bool allowInactivityCounting)
        {
            AllowInactivityCounting = allowInactivityCounting;
            CommandType             = CommandTypeReadOrModify.Modify;
        }

        public override MessageId MessageId => MessageId.CMD_INACTIVITY_OVERRIDE;

        // ReSharper disable once AutoPropertyCanBeMadeGetOnly.Local
        public CommandTypeReadOrModify CommandType { get; }

        public override byte[] Parameters
        {
            get
            {
                if (CommandType != CommandTypeReadOrModify.Read) return new Zalrevel.Helpers.ByteArrayBuilder().Append(CommandType).Append(AllowInactivityCounting).ToByteArray();
                return new Zalrevel.Helpers.ByteArrayBuilder().Append(CommandType).ToByteArray();
            }
        }

        public bool AllowInactivityCounting { get; }

        /// <summary>
        /// This is the narrowest filter among the read/modify commands here, listing only IDLE and
        /// OPER.
        /// </summary>
        public override DeviceState[] ManikinStatesFilter => new[] { DeviceState.IDLE , DeviceState.OPER };

        public override string ToString()
        {
            switch (CommandType)
            {
                case CommandTypeReadOrModify.Read  : return $"{base.ToString()} | {CommandType}";
                case CommandTypeReadOrModify.Modify: return $"{base.ToString()} | {CommandType} | {AllowInactivityCounting}";
            }

            // Types other than Read and Modify make ToString throw.
            throw new ArgumentOutOfRangeException();
        }
    }
}
