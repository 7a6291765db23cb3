/*
 * Builds the command that reads or overrides the BLS client settings on the device. The
 * parameterless constructor leaves CommandType at its enum default and Settings unset, while the
 * settings constructor selects Modify. Parameters and ToString both branch on CommandType, so the
 * constructor chosen decides the payload.
 */
using System;
using Zalrevel.Usb.Messages.CommunicationObjects.Enums;

namespace Zalrevel.Usb.Messages.Commands
{
    public sealed class CmdBlsClientOverrideSettings : CommandMessage
    {
        // ReSharper disable once MemberCanBePrivate.Global
        public BlsDefaultSettings Settings { get; }

        public override MessageId MessageId => MessageId.CMD_BLS_CLIENT_OVERRIDE_SETTINGS;

        public CmdBlsClientOverrideSettings() { }

        public CmdBlsClientOverrideSettings(BlsDefaultSettings settings)
        {
            Settings        = settings;
            CommandType     = CommandTypeReadOrModify.Modify;
        }

        // ReSharper disable once AutoPropertyCanBeMadeGetOnly.Local
        public CommandTypeReadOrModify CommandType { get; }

        public override byte[] Parameters
        {
            get
            {
                // Every CommandType other than Read takes this branch, not just Modify, so the
                // settings are appended after the command type for any such value.
                if (CommandType != CommandTypeReadOrModify.Read)
                {
                    return new Zalrevel.Helpers.ByteArrayBuilder()
                        .Append(CommandType)
                        .Append(Settings)
                        .ToByteArray();
                }

                return new Zalrevel.Helpers.ByteArrayBuilder()
                    .Append(CommandType)
                    .ToByteArray();
            }
        }

        public override DeviceState[] ManikinStatesFilter => new[] {DeviceState.IDLE, DeviceState.OPER, DeviceState.STANDALONE};

        public override string ToString()
        {
            switch (CommandType)
            {
                case CommandTypeReadOrModify.Read  : return $"{base.ToString()} | {CommandType}";
                case CommandTypeReadOrModify.Modify: return $"{base.ToString()} | {CommandType} | {Settings}";
            }

            // Reached for any CommandType other than Read or Modify, so logging such an instance
            // throws instead of returning text.
            throw new ArgumentOutOfRangeException();
        }
    }
}
