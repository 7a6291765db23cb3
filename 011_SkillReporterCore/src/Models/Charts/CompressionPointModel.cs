/*
 * Chart point that adds a type, a good flag, an unsigned timestamp and a raw float value; the
 * constructor sets only the base position and value.
 */
using System;
using Zalrevel.Life.Charts;

namespace SkillReporter.Core.Models.Charts
{
    public class CompressionPointModel : ChartPoint
    {
        public CompressionPointType PointType { get; set; }
        public bool IsGood { get; set; }
        public uint TimeStamp { get; set; }
        public float RealValue { get; set; }

        public CompressionPointModel(DateTime position, double value) : base(position, value) { }
    }
}
