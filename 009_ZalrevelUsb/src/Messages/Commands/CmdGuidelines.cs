/*
 * Builds the guidelines command in one of four forms chosen by constructor: Read or ReadDefault
 * from the flag constructor, ReadById from the id constructor, and Modify from the details-and-id
 * constructor. Parameters writes the type and a zero byte. It then adds the ASCII id for ReadById,
 * or the details bytes, another zero byte and the ASCII id for Modify. ToString branches the same
 * way but falls back to the base text where Parameters would throw.
 */
using System;
using Zalrevel.Usb.Messages.CommunicationObjects;
using Zalrevel.Usb.Messages.CommunicationObjects.Enums;

namespace Zalrevel.Usb.Messages.Commands
{
    public sealed class CmdGuidelines : CommandMessage
    {
        public CmdGuidelines(bool isReadDefault = false)
        {
            // isReadDefault defaults to false, so new CmdGuidelines() is a plain Read.
            CommandType      = isReadDefault ? CommandTypeReadOrModifyGuideline.ReadDefault : CommandTypeReadOrModifyGuideline.Read;
        }

        public CmdGuidelines(string guidelineId)
        {
            GuidelineId      = guidelineId;
            CommandType      = CommandTypeReadOrModifyGuideline.ReadById;
        }

        public CmdGuidelines(GuidelineDetails guidelineDetails,string guidelineId)
        {
            GuidelineId      = guidelineId;
            GuidelineDetails = guidelineDetails;
            CommandType      = CommandTypeReadOrModifyGuideline.Modify;
        }

        public override MessageId MessageId => MessageId.CMD_GUIDELINES;

        public override DeviceState[] ManikinStatesFilter => new[]
        {
            DeviceState.IDLE,
            DeviceState.OPER,
            DeviceState.STANDALONE
        };

        // ReSharper disable once AutoPropertyCanBeMadeGetOnly.Local
        public CommandTypeReadOrModifyGuideline CommandType { get; }

        // ReSharper disable UnusedAutoPropertyAccessor.Global
        public string GuidelineId { get; }

        public GuidelineDetails GuidelineDetails { get; }
        // ReSharper restore UnusedAutoPropertyAccessor.Global

        public override byte[] Parameters
        {
            get
            {
                switch (CommandType)
                {
                    // Read and ReadDefault send the same layout, the type followed by a zero byte,
                    // and differ only in the type value.
                    case CommandTypeReadOrModifyGuideline.Read:        return new Zalrevel.Helpers.ByteArrayBuilder().Append(CommandType).Append((byte)0).ToByteArray();
                    case CommandTypeReadOrModifyGuideline.ReadDefault: return new Zalrevel.Helpers.ByteArrayBuilder().Append(CommandType).Append((byte)0).ToByteArray();
                    case CommandTypeReadOrModifyGuideline.ReadById:    return new Zalrevel.Helpers.ByteArrayBuilder().Append(CommandType).Append((byte)0).AppendInAscii(GuidelineId).ToByteArray();
                    // For Modify the id follows the details after a zero separator, so the byte
                    // length of the details decides where the id starts. A null GuidelineDetails
                    // throws when ToByteArray is called on it.
                    case CommandTypeReadOrModifyGuideline.Modify:      return new Zalrevel.Helpers.ByteArrayBuilder().Append(CommandType).Append((byte)0).Append(GuidelineDetails.ToByteArray()).Append((byte)0).AppendInAscii(GuidelineId).ToByteArray();
                    default:                                           throw new ArgumentOutOfRangeException();
                }
            }
        }

        public override string ToString()
        {
            switch (CommandType)
            {
                case CommandTypeReadOrModifyGuideline.Read       : return $"{base.ToString()} | {CommandType}";
                case CommandTypeReadOrModifyGuideline.ReadDefault: return $"{base.ToString()} | {CommandType}";
                case CommandTypeReadOrModifyGuideline.ReadById   : return $"{base.ToString()} | {CommandType} | {GuidelineId}";
                // The Modify text shows the details but not GuidelineId.
                case CommandTypeReadOrModifyGuideline.Modify     : return $"{base.ToString()} | {CommandType} | {GuidelineDetails}";
            }

            return $"{base.ToString()}";
        }
    }
}
