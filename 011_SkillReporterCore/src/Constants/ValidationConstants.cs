using System.Text.RegularExpressions;

namespace SkillReporter.Core.Constants
{
    public static class ValidationConstants
    {
        public static readonly Regex EmailPattern = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s]+$");

        /// <summary>
        /// Matches one ASCII character.
        /// </summary>
        public static readonly Regex AsciiPattern = new Regex(@"[\x00-\x7F]");
    }
}
