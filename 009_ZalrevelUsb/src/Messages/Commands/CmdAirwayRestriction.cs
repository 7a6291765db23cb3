/*
 * Builds the airway restriction command, which either reads or modifies the left and right
 * restriction values. The two-byte constructor sets CommandType to Modify, while the parameterless
 * one leaves every property at its default value. Parameters and ToString both branch on
 * CommandType to choose between the short form and the full form with both restrictions.
 */
using System;
using Zalrevel.Helpers;
using Zalrevel.Usb.Messages.CommunicationObjects.Enums;

namespace Zalrevel.Usb.Messages.Commands
{
    public sealed class CmdAirwayRestriction : CommandMessage
    {
        public override MessageId MessageId => MessageId.CMD_AIRWAY_RESTRICTION;

        /// <summary>
        /// CommandType is left unset here, so Parameters and ToString see the enum's default value
        /// and both restrictions stay zero.
        /// </summary>
        public CmdAirwayRestriction()
        {
        }

        public CmdAirwayRestriction(byte leftRestriction, byte rightRestriction)
        {
            CommandType = CommandTypeReadOrModify.Modify;
            LeftRestriction = leftRestriction;
            RightRestriction = rightRestriction;
        }

        /// <summary>
        /// Gets LeftRestriction
        /// </summary>
        public byte LeftRestriction { get; }

        /// <summary>
        /// Gets RightRestriction
        /// </summary>
        public byte RightRestriction { get; }

        /// <summary>
        /// Selects the payload form: a Read request sends only this value, and any other value
        /// makes Parameters append LeftRestriction, then RightRestriction, after it.
        /// </summary>
        public CommandTypeReadOrModify CommandType { get; }

        /// <summary>
        /// Gets the command parameters as a byte array
        /// </summary>
        public override byte[] Parameters =>
            CommandType == CommandTypeReadOrModify.Read
                ? new ByteArrayBuilder()
                    .Append(CommandType)
                    .ToByteArray()
                : new ByteArrayBuilder()
                    .Append(CommandType)
                    .Append(LeftRestriction)
                    .Append(RightRestriction)
                    .ToByteArray();


        /// <summary>
        /// A new array is built on each read, listing IDLE, OPER and STANDALONE, so no caller
        /// shares or alters another's copy.
        /// </summary>
        public override DeviceState[] ManikinStatesFilter => new[]
        {
            DeviceState.IDLE,
            DeviceState.OPER,
            DeviceState.STANDALONE,
        };

        public override string ToString()
        {
            switch (CommandType)
            {
                case CommandTypeReadOrModify.Read:
                    return $"{base.ToString()} | {CommandType}";
                case CommandTypeReadOrModify.Modify:
                    return $"{base.ToString()} | {CommandType} | LeftRestriction {LeftRestriction} | RightRestriction {RightRestriction}";
                default:
                    // Only Read and Modify are formatted; any other CommandType throws here, while
                    // Parameters would still emit the full form for it.
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
