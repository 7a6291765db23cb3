/*
 * Shows a modal registration page that walks the user through its steps in one multi-view control.
 * Whenever the page's binding context changes, it builds four step views, for email address, name,
 * password and one-time-code verification, and gives each the page's ViewModel, so every step
 * reads and writes the same registration state.
 */
using SkillReporter.Core.Presentation.ViewModels.SignIn;
using SkillReporter.Forms.Components;
using SkillReporter.Forms.Components.Registration;
using SkillReporter.Forms.Views.Base;
using MvvmCross.Forms.Presenters.Attributes;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SkillReporter.Forms.Views.SignIn
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [MvxModalPresentation]
    public partial class RegistrationPage : BaseContentPage<RegistrationViewModel>
    {
        public RegistrationPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Each change of binding context assigns a new array, replacing the previous step views
        /// instead of reusing them.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            // The array's order sets the step order shown to the user.
            MultiView.ItemSource = new View[]
                                   {
                                       new AddEmailAddressView
                                       {
                                           BindingContext = ViewModel
                                       },
                                       new AddNameView
                                       {
                                           BindingContext = ViewModel
                                       },
                                       new AddPasswordView
                                       {
                                           BindingContext = ViewModel
                                       },
                                       new OTPVerificationView
                                       {
                                           BindingContext = ViewModel
                                       }
                                   };

            base.OnBindingContextChanged();
        }
    }
}
