/*
 * Contract for reading and setting lower and upper mask Y positions as floats.
 */
namespace SkillReporter.Forms.Controls
{
    public interface IMaskChartStyle
    {
        float LowerMaskYValue { get; set; }
        float UpperMaskYValue { get; set; }
    }
}
