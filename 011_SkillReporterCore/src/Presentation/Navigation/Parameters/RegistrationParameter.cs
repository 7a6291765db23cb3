/*
 * Starts with only a registration phase, which cannot change afterwards. The email, UID, password
 * and name properties stay null until a caller sets them through their public setters.
 */
using SkillReporter.Core.Models.Enums;

namespace SkillReporter.Core.Presentation.Navigation.Parameters
{
    public class RegistrationParameter : IParameter
    {
        public RegistrationPhase RegistrationPhase { get; }

        public string Email { get; set; }

        public string UID { get; set; }

        public string Password { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public RegistrationParameter(RegistrationPhase phase)
        {
            RegistrationPhase = phase;
        }
    }
}
