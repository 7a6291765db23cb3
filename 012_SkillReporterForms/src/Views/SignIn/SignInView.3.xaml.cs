using System.CodeDom.Compiler;
using Zalrevel.Helpers.Xamarin;
using Zalrevel.Helpers.Xamarin.Extensions;
using Zalrevel.Helpers.Xamarin.Keyboards;
using MvvmCross.Forms.Presenters.Attributes;
using SkillReporter.Core.Constants;
using SkillReporter.Core.Presentation.ViewModels.SignIn;
using SkillReporter.Forms.Services.Implementations;
using SkillReporter.Forms.Views.Base;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SkillReporter.Forms.Views.SignIn
{
    [MvxModalPresentation]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SignInView : BaseContentPage<SignInViewModel>
    {
        [GeneratedCode("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private ScrollView ScrollElement;

        private void __InitComponentRuntime()
        {
            this.LoadFromXaml(typeof(SignInView));
            ScrollElement = this.FindByName<ScrollView>("ScrollElement");
        }
    }
}
