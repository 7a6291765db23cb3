/*
 * Stores chest compression fraction results as durations, a pause count and an integer percent.
 * Nothing here derives the percent from the durations or checks that the parts add up to the
 * session duration.
 */
using System;

namespace SkillReporter.Core.Models.Training
{
    public class SummaryStatisticChestCompressionFractionModel
    {
        public TimeSpan SessionDuration { get; set; }
        public TimeSpan ManikinSessionDuration { get; set; }
        public TimeSpan CompressionDuration { get; set; }
        public TimeSpan PauseDuration { get; set; }
        public TimeSpan LongestPauseDuration { get; set; }
        public TimeSpan VentilationPauseDuration { get; set; }
        public TimeSpan PeriShockPauseDuration { get; set; }
        public int NumberOfPauses { get; set; }
        public int CompressionFractionPercent { get; set; }
    }
}
