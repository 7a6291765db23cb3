/*
 * States of the learner's manikin connection flow, from TurnOn at 0 to ChooseAnother.
 */
namespace SkillReporter.Core.Models.Enums
{
    public enum LearnerConnectManikin
    {
        TurnOn,
        Searching,
        Connecting,
        Connected,
        ConnectionFailed,
        ChooseAnother
    }
}
