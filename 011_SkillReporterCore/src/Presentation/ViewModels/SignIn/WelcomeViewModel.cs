/*
 * Backs a welcome screen that offers sign-in, sign-up, a learner path and two legal links, each
 * through an MvvmCross async command. The constructor resets the default environment configuration
 * and derives IsSignUpSkipped from its subscription version, and that flag then decides what
 * CreateAccountCommand does. Each handler first logs a touch-up action to analytics under this
 * view's AnalyticsTitle. It then opens a dialog, navigates, or opens a page in the
 * system-preferred browser.
 */
using Zalrevel.Events.Models.Enums;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using SkillReporter.Core.Models.Enums;
using SkillReporter.Core.Presentation.Localization;
using SkillReporter.Core.Presentation.Navigation.Parameters;
using SkillReporter.Core.Presentation.ViewModels.Base;
using SkillReporter.Core.Services.Analytics;
using SkillReporter.Core.Services.Dialogs;
using SkillReporter.Core.Services.EnvironmentConfiguration;
using SkillReporter.Core.Services.Settings;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace SkillReporter.Core.Presentation.ViewModels.SignIn
{
    public class WelcomeViewModel : BaseViewModel
    {
        private readonly IDialogService dialogService;
        private readonly IEnvironmentConfigurationService environmentConfigurationService;
        private readonly ISettingService settingService;

        private bool isSignUpSkipped;
        public bool IsSignUpSkipped
        {
            get => isSignUpSkipped;
            set
            {
                // Returning early on an unchanged value keeps bound views from getting redundant
                // change notifications.
                if (isSignUpSkipped == value)
                    return;
                isSignUpSkipped = value;
                RaisePropertyChanged(() => IsSignUpSkipped);
            }
        }

        public override string Title => Resources.WelcomeView_Title;
        public override string AnalyticsTitle => "Welcome View";

        public MvxAsyncCommand LoginCommand { get; }
        public MvxAsyncCommand CreateAccountCommand { get; }
        public MvxAsyncCommand ContinueCommand { get; }
        public MvxAsyncCommand TermsAndConditionsCommand { get; }
        public MvxAsyncCommand PrivacyPolicyCommand { get; }


        public WelcomeViewModel(
            IDialogService dialogService,
            IEnvironmentConfigurationService environmentConfigurationService,
            ISettingService settingService
        )
        {
            this.dialogService = dialogService;
            this.environmentConfigurationService = environmentConfigurationService;
            this.settingService = settingService;

            LoginCommand = new MvxAsyncCommand(OnLoginAsync);
            CreateAccountCommand = new MvxAsyncCommand(OnCreateAccountAsync);
            ContinueCommand = new MvxAsyncCommand(OnContinueAsync);
            TermsAndConditionsCommand = new MvxAsyncCommand(OnTermsAndConditionAsync);
            PrivacyPolicyCommand = new MvxAsyncCommand(OnPrivacyPolicyAsync);

            // This goes through the SettingService member, not the injected settingService field,
            // and stores DateTime.MinValue as the last app-opened date.
            SettingService.LastAppOpenedDate = DateTime.MinValue;
            // SetDefault must run before Configuration is read on the next line, so
            // IsSignUpSkipped reflects the default configuration rather than whatever was active
            // before.
            this.environmentConfigurationService.SetDefault();
            // IsSignUpSkipped is true only for the FreeNoLogin subscription version. Any other
            // version leaves sign-up enabled.
            IsSignUpSkipped = this.environmentConfigurationService.Configuration.SubscriptionVersion == Models.Enums.SubscriptionVersion.FreeNoLogin;
        }

        private Task OnLoginAsync()
        {
            AnalyticProvider.TrackEvent(AnalyticsTitle, InteractionType.OnTouchUp, "Login Button", EventType.Action);
            return dialogService.ShowSignInAsync(true);
        }

        private Task OnCreateAccountAsync()
        {
            // With sign-up skipped, this button enters the app directly. It goes to the main view
            // if the what's-new screen has already been shown, and to that screen first otherwise.
            // Each branch logs its own button label.
            if (IsSignUpSkipped)
            {
                AnalyticProvider.TrackEvent(AnalyticsTitle, InteractionType.OnTouchUp, "Get Started Button", EventType.Action);
                if (settingService.HasWhatsNewShown)
                    return NavigationService.NavigateMainAsync();
                else
                    return NavigationService.NavigateWhatsNewAsync();
            }
            else
            {
                AnalyticProvider.TrackEvent(AnalyticsTitle, InteractionType.OnTouchUp, "Create Account Button", EventType.Action);
                // Sign-up starts at the email setup phase of registration.
                return dialogService.ShowSignUpAsync(new RegistrationParameter(RegistrationPhase.SetupEmail));
            }
        }

        private Task OnContinueAsync()
        {
            AnalyticProvider.TrackEvent(AnalyticsTitle, InteractionType.OnTouchUp, "Continue Button", EventType.Action);

            // The learner flag is written before navigation starts, and it stays set even if the
            // navigation fails.
            SettingService.IsLearnerUser = true;
            return NavigationService.NavigateLearnerAsync();
        }

        private Task OnTermsAndConditionAsync()
        {
            AnalyticProvider.TrackEvent(AnalyticsTitle, InteractionType.OnTouchUp, "Terms And Conditions Link", EventType.Action);
            return Browser.OpenAsync("https://downloads.example/software/release/TermsAndConditions_App_en.pdf", BrowserLaunchMode.SystemPreferred);
        }

        private Task OnPrivacyPolicyAsync()
        {
            AnalyticProvider.TrackEvent(AnalyticsTitle, InteractionType.OnTouchUp, "Privacy Policy Link", EventType.Action);
            return Browser.OpenAsync("https://www.company.example/support/customer-service/privacy-statement/", BrowserLaunchMode.SystemPreferred);
        }
    }
}
