/*
 * Holds one UserData object as the configuration payload; User stays null until set.
 */
namespace SkillReporter.Core.Models
{
    public class AppConfigurationDataModel
    {
        public UserData User { get; set; }
    }
}
