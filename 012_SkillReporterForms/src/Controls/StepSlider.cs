using Xamarin.Forms;

namespace SkillReporter.Forms.Controls
{
    /// <summary>
    /// A slider whose look (track and orange or grey thumb) the platform renderer supplies.
    /// </summary>
    public class StepSlider : Slider
    {
    }
}
