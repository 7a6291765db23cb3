/*
 * Maps each guideline choice for a manikin onto the base class's little-guideline setup and passes
 * the organisation value that call should apply. Only the ERC choice passes a different value.
 */
using System.Threading.Tasks;
using Zalrevel.Ble.ServiceDefinitions;
using SkillReporter.Core.Models.Devices.Manikins;
using SkillReporter.Core.Services.Settings;

namespace SkillReporter.Core.Services.Guidelines.Ble.Configurations
{
    internal class LittleGuidelinesConfiguration : BaseGuidelinesConfiguration
    {
        public LittleGuidelinesConfiguration(ISettingService settingService) : base(settingService) { }

        /// <summary>
        /// Custom, SRFAC and AHA all pass GuidelinesOrganisation.Ema, so these three choices
        /// configure the manikin the same way here.
        /// </summary>
        public override Task ConfigureCustomGuideline(ManikinDevice manikin) => base.ConfigureLittleGuideline(manikin, GuidelinesOrganisation.Ema);

        public override Task ConfigureSRFACGuideline(ManikinDevice manikin) => base.ConfigureLittleGuideline(manikin, GuidelinesOrganisation.Ema);

        public override Task ConfigureAHAGuideline(ManikinDevice manikin) => base.ConfigureLittleGuideline(manikin, GuidelinesOrganisation.Ema);

        public override Task ConfigureERCGuideline(ManikinDevice manikin) => base.ConfigureLittleGuideline(manikin, GuidelinesOrganisation.Erc);
    }
}
