using AutoMapper;
using Com.Raldaza.Controls;
using MvvmCross;
using MvvmCross.Forms.Presenters.Attributes;
using SkillReporter.Core.Helpers;
using SkillReporter.Core.Presentation.ViewModels.Learner;
using SkillReporter.Forms.Controls;
using SkillReporter.Forms.Enums;
using SkillReporter.Forms.Services.ViewModelConverters;
using SkillReporter.Forms.Views.Base;
using SkillReporter.Forms.Views.Learner.Base;
using SkillReporter.Forms.Views.Learner.Cell;
using SkillReporter.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SkillReporter.Forms.Views.Learner
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [MvxContentPagePresentation(WrapInNavigationPage = true, Animated = false)]
    public partial class LearnerDevicesPage : BaseContentPage<LearnerDevicesViewModel>
    {
        #region Constructors

        public LearnerDevicesPage()
        {
            InitializeComponent();
        }

        #endregion

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // Binding context can become null, e.g. when the page is torn down; without this guard
            // ViewModel would be null and reading SelectedManikin would throw.
            if (BindingContext == null) return;

            // The fallback is loaded from the assembly that defines CachedImageSource, so the
            // resource name must match an embedded resource there.
            ConnectedManikinImage.DefaultSource = ImageSource.FromResource(
                "SkillReporter.Forms.Images.manikin-battery-percent-0.svg",
                typeof(CachedImageSource).Assembly);

            // Assigned once per context change, so a later change of SelectedManikin does not
            // reach the image.
            ConnectedManikinImage.BindedModel = ViewModel.SelectedManikin;
        }
    }
}
