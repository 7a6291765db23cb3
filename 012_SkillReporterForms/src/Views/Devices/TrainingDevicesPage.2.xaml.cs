using SkillReporter.Core.Presentation.ViewModels.Devices;
using SkillReporter.Core.Shared.Helpers;
using SkillReporter.Forms.Presenters.Modals;
using SkillReporter.Forms.Views.Base;
using Xamarin.Forms;

namespace SkillReporter.Forms.Views.Devices
{
    public partial class TrainingDevicesPage : BaseContentPage<TrainingDevicesViewModel>
    {
        /// <summary>
        /// Default is false, so the list starts expanded; TwoWay lets the page push changes to
        /// IsCollapsed back to its bound source.
        /// </summary>
        public static readonly BindableProperty IsCollapsedProperty = BindableProperty.Create(nameof(IsCollapsed), typeof(bool), typeof(TrainingDevicesPage), false, BindingMode.TwoWay);
    }
}
