/*
 * Builds the command that reads or sets the device name. The name constructor accepts at most 32
 * characters. A longer name is logged under the DeviceIO category, and the object is left as the
 * parameterless constructor leaves it, with a null DeviceName and the default CommandType.
 * Parameters sends the name as ASCII text plus a '\0' terminator whenever the type is not Read.
 */
using System;
using Zalrevel.Helpers.Logging;
using Zalrevel.Usb.Messages.CommunicationObjects.Enums;

namespace Zalrevel.Usb.Messages.Commands
{
    public sealed class CmdDeviceName : CommandMessage
    {
        public CmdDeviceName() {}

        public CmdDeviceName(string deviceName)
        {
            // Counts string characters, so a 32-character name passes and a 33-character one is
            // rejected. A null name throws NullReferenceException here.
            if (deviceName.Length > 32)
            {
                this.Error($"String '{deviceName}' is too long : {deviceName.Length} > 32", "DeviceIO");
                return;
            }

            DeviceName      = deviceName;
            CommandType     = CommandTypeReadOrModify.Modify;
        }

        public override MessageId MessageId => MessageId.CMD_DEVICE_NAME;

        // ReSharper disable once AutoPropertyCanBeMadeGetOnly.Local
        public CommandTypeReadOrModify CommandType { get; }

        public override byte[] Parameters
        {
            get
            {
                if (CommandType != CommandTypeReadOrModify.Read)
                {
                    return new Zalrevel.Helpers.ByteArrayBuilder()
                        .Append(CommandType)
                        .AppendInAscii(DeviceName)
                        .Append('\0')
                        .ToByteArray();
                }

                return new Zalrevel.Helpers.ByteArrayBuilder()
                    .Append(CommandType)
                    .ToByteArray();
            }
        }

        public string DeviceName { get; }

        public override DeviceState[] ManikinStatesFilter => new[] {DeviceState.IDLE, DeviceState.OPER, DeviceState.STANDALONE, DeviceState.ERROR};

        public override string ToString()
        {
            switch (CommandType)
            {
                case CommandTypeReadOrModify.Read  : return $"{base.ToString()} | {CommandType}";
                case CommandTypeReadOrModify.Modify: return $"{base.ToString()} | {CommandType} | {DeviceName}";
            }

            // Only Read and Modify produce text; any other type throws.
            throw new ArgumentOutOfRangeException();
        }
    }
}
