/*
 * Code-behind for a page presented modally without animation, typed to ChokingBabyViewModel
 * through its base page, with its XAML compiled at build time.
 */
using MvvmCross.Forms.Presenters.Attributes;
using SkillReporter.Core.Presentation.ViewModels.Training;
using SkillReporter.Forms.Views.Base;
using Xamarin.Forms.Xaml;

namespace SkillReporter.Forms.Views.Training
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [MvxModalPresentation(Animated = false)]
    public partial class ChokingBabyView : BaseContentPage<ChokingBabyViewModel>
    {
        public ChokingBabyView()
        {
            // Builds the controls declared in the XAML, so they exist before the page is shown.
            InitializeComponent();
        }
    }
}
