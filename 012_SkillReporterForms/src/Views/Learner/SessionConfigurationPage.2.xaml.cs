using MvvmCross.Forms.Presenters.Attributes;
using SkillReporter.Core.Presentation.ViewModels.Learner;
using SkillReporter.Forms.Views.Base;
using Xamarin.Forms.Xaml;

namespace SkillReporter.Forms.Views.Learner
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [MvxNavigationPagePresentation(Animated = false, WrapInNavigationPage = true)]
    public partial class SessionConfigurationPage : BaseContentPage<SessionConfigurationViewModel>
    {
    }
}
