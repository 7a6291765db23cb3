/*
 * Applies a guideline and the hand-position and pre-ventilation switches to a manikin, and reads
 * back its LimitsSettingsModel.
 */
using System.Threading.Tasks;
using SkillReporter.Core.Models.Devices.Manikins;
using SkillReporter.Core.Models.Enums;
using SkillReporter.Core.Models.Training;

namespace SkillReporter.Core.Services.Guidelines
{
    public interface IGuidelinesService
    {
        Task SetGuidelineAsync(ManikinDevice manikin, GuidelineType guideline);

        Task<LimitsSettingsModel> GetLimitsAsync(ManikinDevice manikin);

        Task SetHandPositionAndPreVentilation(ManikinDevice manikin, bool handPositionEnabled, bool preVentilationEnabled);
    }
}
