using SkillReporter.Forms.Controls;
using Xamarin.Forms;

namespace SkillReporter.Forms.Components
{
    /// <summary>
    /// One step icon of an AED scenario row; Value "0" to "4" names the step
    /// (scenario_step_&lt;value&gt;.svg).
    /// </summary>
    public class ImageScenarioView : TintedCachedImage
    {
        public static readonly BindableProperty ValueProperty = BindableProperty.Create(nameof(Value), typeof(string), typeof(ImageScenarioView), null, propertyChanged: (b, o, n) => ((ImageScenarioView)b).Source = $"resource://SkillReporter.Forms.Resources.scenario_step_{n}.svg");

        public string Value { get => (string)GetValue(ValueProperty); set => SetValue(ValueProperty, value); }
    }
}
