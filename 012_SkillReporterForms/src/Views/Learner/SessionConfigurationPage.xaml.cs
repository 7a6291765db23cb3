/*
 * Code-behind for a Xamarin.Forms page bound to SessionConfigurationViewModel through its generic
 * base; MvvmCross shows it wrapped in a navigation page, without animation.
 */
using MvvmCross.Forms.Presenters.Attributes;
using SkillReporter.Core.Presentation.ViewModels.Learner;
using SkillReporter.Forms.Views.Base;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SkillReporter.Forms.Views.Learner
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [MvxNavigationPagePresentation(WrapInNavigationPage = true, Animated = false)]
    public partial class SessionConfigurationPage : BaseContentPage<SessionConfigurationViewModel>
    {
        public SessionConfigurationPage()
        {
            // Creates the controls declared in the page's compiled XAML; skip it and none exist.
            this.InitializeComponent();
        }        
    }
}
