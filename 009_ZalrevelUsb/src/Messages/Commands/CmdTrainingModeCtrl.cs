using Zalrevel.Helpers;
using Zalrevel.Usb.Messages.CommunicationObjects.Enums;

namespace Zalrevel.Usb.Messages.Commands
{
    /// <summary>
    ///     Purpose : If you want to change the state of scoring and audio cues, you use the CMD_TRAINING_MODE_CTRL command (sendDeviceCommand) :
    ///                 -Normal – the manikin is scored and audio cues,
    ///                 -NoScoreNoAudio – the manikin is not scored and audio cues are silent,
    ///                 -RealtimeOnly – the sustained rates are not scored and audio cues are silent,
    ///                 -AudioOnly – the manikin is not scored but cues are functional.
    ///                 -ScoreOnly – the manikin is scored and audio cues are silent
    /// </summary>
    public sealed class CmdTrainingModeCtrl : CommandMessage
    {
        public override MessageId MessageId => MessageId.CMD_TRAINING_MODE_CTRL;

        /// <summary>
        /// This command always sets the mode; there is no read form.
        /// </summary>
        public CmdTrainingModeCtrl(TrainingMode trainingMode) 
        {
            TrainingMode = trainingMode;
        }

        public TrainingMode TrainingMode { get; }

        /// <summary>
        /// Sends one TrainingMode value, without the read/modify prefix the other mode commands
        /// use.
        /// </summary>
        public override byte[] Parameters => new ByteArrayBuilder()
            .Append(TrainingMode)
            .ToByteArray();

        /// <summary>
        /// May be sent only in IDLE, OPER and STANDALONE.
        /// </summary>
        public override DeviceState[] ManikinStatesFilter => new[]
        {
            DeviceState.IDLE,
            DeviceState.OPER,
            DeviceState.STANDALONE,
        };

        public override string ToString() => $"{base.ToString()} | {TrainingMode}";
    }
}
