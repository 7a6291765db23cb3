using MvvmCross.Forms.Presenters.Attributes;
using SkillReporter.Core.Presentation.ViewModels.SignIn;
using SkillReporter.Forms.Views.Base;
using Xamarin.Forms.Xaml;

namespace SkillReporter.Forms.Views.SignIn
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [XamlFilePath("Views/SignIn/SignInView.xaml")]
    [MvxModalPresentation]
    public partial class SignInView : BaseContentPage<SignInViewModel>
    {
        /// <summary>
        /// Shown modally by MvvmCross because of MvxModalPresentation, so it sits over the current
        /// navigation stack.
        /// </summary>
        public SignInView()
        {
            // Builds the controls from the compiled XAML, so it must run before any control field
            // is used.
            this.InitializeComponent();
        }
    }
}
