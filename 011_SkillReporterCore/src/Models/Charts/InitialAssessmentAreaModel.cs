/*
 * Chart area between two times with a good flag and a duration in seconds, rounded to one decimal
 * and computed once in each constructor.
 */
using System;
using Zalrevel.Life.Charts;

namespace SkillReporter.Core.Models.Charts
{
    public class InitialAssessmentAreaModel : ChartArea
    {
        public bool IsGood { get; set; }
        public double DurationInSec { get; set; }

        public InitialAssessmentAreaModel(DateTime from, DateTime to, bool isGood) : base(@from, to)
        {
            IsGood = isGood;
            // Example: a 12.34 s span gives 12.3; a To earlier than From gives a negative
            // duration.
            DurationInSec = Math.Round((To - From).TotalSeconds, 1);
        }

        public InitialAssessmentAreaModel(DateTime from, DateTime to) : base(@from, to)
        {
            IsGood = false;
            DurationInSec = Math.Round((To - From).TotalSeconds, 1);
        }
    }
}
