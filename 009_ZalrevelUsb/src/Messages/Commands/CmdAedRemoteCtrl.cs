/*
 * Builds the CMD_AED_REMOTE_CTRL command, which carries a remote-control button and a scenario
 * number as its parameter bytes and declares three allowed device states.
 */
using Zalrevel.Helpers;
using Zalrevel.Usb.Messages.CommunicationObjects.Enums;

namespace Zalrevel.Usb.Messages.Commands
{
    public sealed class CmdAedRemoteCtrl : CommandMessage
    {
        public override MessageId MessageId => MessageId.CMD_AED_REMOTE_CTRL;

        public CmdAedRemoteCtrl(AedRemoteControlButtons command, byte scenarioNumber)
        {
            Command = command;
            ScenarioNumber = scenarioNumber;
        }

        public override DeviceState[] ManikinStatesFilter => new[]
        {
            DeviceState.IDLE,
            DeviceState.OPER,
            DeviceState.STANDALONE,
        };

        public AedRemoteControlButtons Command { get; }
        public byte ScenarioNumber { get; }

        /// <summary>
        /// The button value is appended before the scenario number, so the payload order is button,
        /// then scenario; swapping these lines changes what the device receives.
        /// </summary>
        public override byte[] Parameters => new ByteArrayBuilder()
            .Append(Command)
            .Append(ScenarioNumber)
            .ToByteArray();

        public override string ToString()
        {
            return $"{base.ToString()} | {Command} | ScenarioNumber {ScenarioNumber}";
        }
    }
}
