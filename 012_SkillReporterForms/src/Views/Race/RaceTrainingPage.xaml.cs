/*
 * Xamarin.Forms page for RaceTrainingViewModel, presented modally by MvvmCross without animation,
 * with its XAML compiled at build time.
 */
namespace SkillReporter.Forms.Views.Race {
    using MvvmCross.Forms.Presenters.Attributes;
    using SkillReporter.Core.Presentation.ViewModels.Race;
    using SkillReporter.Forms.Views.Base;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    [MvxModalPresentation(Animated = false)]
    public partial class RaceTrainingPage : BaseContentPage<RaceTrainingViewModel> {

        public RaceTrainingPage() {
            // Builds the controls declared in the XAML, so named elements exist only after this
            // call.
            this.InitializeComponent();
        }
    }
}
