/*
 * Exposes the active ConfigurationSetting and the name of its JSON file, and can reset to
 * defaults.
 */
using SkillReporter.Core.Models;

namespace SkillReporter.Core.Services.EnvironmentConfiguration
{
    public interface IEnvironmentConfigurationService
    {
        string ConfigurationJsonName { get; }

        ConfigurationSetting Configuration { get; }

        void SetDefault();
    }
}
