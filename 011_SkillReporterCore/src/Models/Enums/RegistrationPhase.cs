/*
 * Sign-up phases in declared order, from SetupEmail through VerifyOTP to Finished.
 */
namespace SkillReporter.Core.Models.Enums
{
    public enum RegistrationPhase
    {
        SetupEmail,
        AddUserInfo,
        AddPassword,
        VerifyOTP,
        Finished
    }
}
