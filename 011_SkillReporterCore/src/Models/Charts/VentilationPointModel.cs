/*
 * Chart point for a ventilation sample with a good flag, an unsigned timestamp that defaults to 0
 * and an integer raw value that the constructor leaves unset.
 */
using System;
using Zalrevel.Life.Charts;

namespace SkillReporter.Core.Models.Charts
{
    public class VentilationPointModel : ChartPoint
    {
        public bool IsGood { get; set; }
        public uint TimeStamp { get; set; }
        public int RealValue { get; set; }

        public VentilationPointModel(DateTime time, double value, bool isGood, uint timeStamp = 0) : base(time, value)
        {
            IsGood = isGood;
            TimeStamp = timeStamp;
        }
    }
}
