/*
 * Modal reset-password page whose XAML is compiled at build time and which MvvmCross presents
 * modally, typed to ResetPasswordViewModel through the generic base page.
 */
using SkillReporter.Core.Converters;
using SkillReporter.Core.Presentation.Localization;
using SkillReporter.Core.Presentation.ViewModels.SignIn;
using SkillReporter.Forms.Converters;
using SkillReporter.Forms.Views.Base;
using MvvmCross.Forms.Presenters.Attributes;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SkillReporter.Forms.Views.SignIn
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [MvxModalPresentation]
    public partial class ResetPasswordView : BaseContentPage<ResetPasswordViewModel>
    {
        public ResetPasswordView()
        {
            // Builds the page from its compiled XAML, so named elements exist only after this
            // call.
            InitializeComponent();
        }
    }
}
