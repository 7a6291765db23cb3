/*
 * Contract exposing one settable float Y value for a good-release threshold.
 */
namespace SkillReporter.Forms.Controls
{
    public interface IMaskWithTreshold
    {
        float GoodReleaseThresholdYValue { get; set; }
    }
}
