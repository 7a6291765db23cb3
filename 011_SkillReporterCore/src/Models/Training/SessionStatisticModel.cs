/*
 * Bundles a session's compression, ventilation and chest compression fraction summaries, each
 * created empty up front. The ventilation setter is internal, so only code in this assembly can
 * replace that object, although any caller can change its properties.
 */
namespace SkillReporter.Core.Models.Training
{
    public class SessionStatisticModel
    {
        public SummaryStatisticCompressionModel SummaryStatisticCompression { get; set; } = new SummaryStatisticCompressionModel();
        public SummaryStatisticVentilationModel SummaryStatisticVentilation { get; internal set; } = new SummaryStatisticVentilationModel();
        public SummaryStatisticChestCompressionFractionModel SummaryStatisticChestCompressionFraction { get; set; } = new SummaryStatisticChestCompressionFractionModel();
    }
}
