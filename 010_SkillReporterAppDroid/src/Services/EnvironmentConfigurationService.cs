/*
 * Names the JSON settings file used by the base environment configuration service on Android.
 */
using SkillReporter.Core.Services.EnvironmentConfiguration;

namespace SkillReporter.App.Droid.Services
{
    public class EnvironmentConfigurationService : BaseEnvironmentConfigurationService
    {
        public override string ConfigurationJsonName => "appsettings.json";
    }
}
