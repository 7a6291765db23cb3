using SkillReporter.Core.Models.Enums;

namespace SkillReporter.Core.Models.REST;

/// <summary>
/// Outcome of a sign-in: its state and, when the account is known, the user.
/// </summary>
public class AuthorizationResponse
{
    public AuthorizationState State { get; }

    public UserData UserData { get; set; }

    public AuthorizationResponse(AuthorizationState state)
    {
        State = state;
    }
}
