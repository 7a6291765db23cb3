/*
 * Builds the command that reads or sets the ECG rhythm. The two-argument constructor selects
 * Modify and stores the rhythm and whether it is running. The parameterless one leaves
 * CommandType, the rhythm and the flag at their defaults. Parameters writes the type and then,
 * outside Read, the rhythm and the running flag in that order.
 */
using System;
using Zalrevel.Usb.Messages.CommunicationObjects.Enums;

namespace Zalrevel.Usb.Messages.Commands
{
    // ReSharper disable UnusedMember.Global
    public sealed class CmdEcgCtrl : CommandMessage
    {
        public CmdEcgCtrl() {}

        public CmdEcgCtrl(EcgRhythm ecgRhythm,bool isRunningRhythm)
        {
            EcgRhythm       = ecgRhythm;
            IsRunningRhythm = isRunningRhythm;
            CommandType     = CommandTypeReadOrModify.Modify;
        }

        public override MessageId MessageId => MessageId.CMD_ECG_CTRL;

        public CommandTypeReadOrModify CommandType { get; }

        public override byte[] Parameters
        {
            get
            {
                // Any type other than Read takes this branch, so the rhythm and flag are sent for
                // Modify and for any other non-Read value.
                if (CommandType != CommandTypeReadOrModify.Read)
                {
                    return new Zalrevel.Helpers.ByteArrayBuilder()
                        .Append(CommandType)
                        .Append(EcgRhythm)
                        .Append(IsRunningRhythm)
                        .ToByteArray();
                }

                return new Zalrevel.Helpers.ByteArrayBuilder()
                    .Append(CommandType)
                    .ToByteArray();
            }
        }

        public EcgRhythm EcgRhythm { get; }

        public bool IsRunningRhythm { get; }

        public override DeviceState[] ManikinStatesFilter => new[] {DeviceState.IDLE, DeviceState.OPER, DeviceState.STANDALONE};

        public override string ToString()
        {
            switch (CommandType)
            {
                case CommandTypeReadOrModify.Read  : return $"{base.ToString()} | {CommandType}";
                case CommandTypeReadOrModify.Modify: return $"{base.ToString()} | {CommandType} | {EcgRhythm} | IsRunning {IsRunningRhythm}";
            }

            // Types other than Read and Modify make ToString throw.
            throw new ArgumentOutOfRangeException();
        }
    }
}
