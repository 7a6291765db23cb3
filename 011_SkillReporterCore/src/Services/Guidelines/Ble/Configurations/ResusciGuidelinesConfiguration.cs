/*
 * Adds no overrides, so every guideline call on this configuration runs the inherited base
 * behaviour.
 */
using SkillReporter.Core.Services.Settings;

namespace SkillReporter.Core.Services.Guidelines.Ble.Configurations
{
    internal class ResusciGuidelinesConfiguration : BaseGuidelinesConfiguration
    {
        public ResusciGuidelinesConfiguration(ISettingService settingService) : base(settingService) { }
    }
}
