using SkillReporter.Core.Presentation.ViewModels.Devices.Items;
using Xamarin.Forms;

namespace SkillReporter.Forms.DataTemplateSelectors
{
    /// <summary>
    /// Picks the row template of a device list: the searching indicator row or a device row.
    /// </summary>
    public class DeviceItemTemplateSelector : DataTemplateSelector
    {
        public DataTemplate DeviceTemplate { get; set; }

        public DataTemplate SearchingTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
            => item is SearchingIndicatorItemViewModel ? SearchingTemplate : DeviceTemplate;
    }
}
