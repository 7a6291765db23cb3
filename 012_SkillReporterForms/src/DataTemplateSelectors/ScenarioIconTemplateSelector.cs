using SkillReporter.Core.Models;
using SkillReporter.Core.Models.Devices.Aed;
using Xamarin.Forms;

namespace SkillReporter.Forms.DataTemplateSelectors
{
    /// <summary>
    /// Picks the row template of an AED scenario (a SpinnerModel whose EnumValue is the
    /// AedScenarioType).
    /// </summary>
    public class ScenarioIconTemplateSelector : DataTemplateSelector
    {
        public DataTemplate FirstDataTemplate { get; set; }

        public DataTemplate SecondDataTemplate { get; set; }

        public DataTemplate ThirdDataTemplate { get; set; }

        public DataTemplate FourDataTemplate { get; set; }

        public DataTemplate FiveDataTemplate { get; set; }

        public DataTemplate SixDataTemplate { get; set; }

        /// <summary>
        /// The item's EnumValue is matched as an AedScenarioType.
        /// </summary>
        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // A null item, an item that is not a SpinnerModel, or a null EnumValue falls to the
            // default.
            switch ((item as SpinnerModel)?.EnumValue)
            {
                case AedScenarioType.Scenario02:
                    return SecondDataTemplate;
                case AedScenarioType.Scenario03:
                    return ThirdDataTemplate;
                case AedScenarioType.Scenario04:
                    return FourDataTemplate;
                case AedScenarioType.Scenario05:
                    return FiveDataTemplate;
                case AedScenarioType.Scenario06:
                    return SixDataTemplate;
                // Scenario01 and every scenario not listed share the first template.
                default:
                    return FirstDataTemplate;
            }
        }
    }
}
