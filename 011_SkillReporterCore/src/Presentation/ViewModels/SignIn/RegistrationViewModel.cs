using System;
using System.Threading.Tasks;
using MvvmCross.Commands;
using SkillReporter.Core.Infrastructure.Extensions;
using SkillReporter.Core.Models.Enums;
using SkillReporter.Core.Models.REST;
using SkillReporter.Core.Presentation.Localization;
using SkillReporter.Core.Presentation.Navigation.Parameters;
using SkillReporter.Core.Presentation.ViewModels.Base;
using SkillReporter.Core.Services.Analytics;
using SkillReporter.Core.Services.Dialogs;
using SkillReporter.Core.Services.Network;
using Xamarin.Essentials;
using Zalrevel.Events.Models.Enums;

namespace SkillReporter.Core.Presentation.ViewModels.SignIn
{
    /// <summary>
    /// Sign-up in the phases of RegistrationPhase: email (checked to be free), name, password
    /// (rated with zxcvbn), one-time code; once the code is accepted the account is finalized and
    /// the user is sent to sign in. Opened at VerifyOTP, it finishes a registration begun earlier.
    /// </summary>
    public class RegistrationViewModel : BaseViewModel<RegistrationParameter>
    {
        #region Properties

        public override string AnalyticsTitle => "Registration View";

        public RegistrationPhase RegistrationPhase { get => registrationPhase; set => SetProperty(ref registrationPhase, value); }
        public string Email
        {
            get => email;
            set
            {
                if (!SetProperty(ref email, value)) return;

                // A changed address hides the warnings of the last check.
                IsEmailWarning = RequiredEmail = IsEmailInvalid = IsEmailInUse = false;
            }
        }
        public string FirstName
        {
            get => firstName;
            set
            {
                if (SetProperty(ref firstName, value)) RequiredFirstName = false;
            }
        }
        public string LastName
        {
            get => lastName;
            set
            {
                if (SetProperty(ref lastName, value)) RequiredLastName = false;
            }
        }
        public string Password { get => password; set => SetProperty(ref password, value); }
        public string OTPCode { get => otpCode; set => SetProperty(ref otpCode, value); }
        public bool RequiredEmail { get => requiredEmail; set => SetProperty(ref requiredEmail, value); }
        public bool IsEmailInvalid { get => isEmailInvalid; set => SetProperty(ref isEmailInvalid, value); }
        public bool IsEmailWarning { get => isEmailWarning; set => SetProperty(ref isEmailWarning, value); }
        public bool IsEmailInUse { get => isEmailInUse; set => SetProperty(ref isEmailInUse, value); }
        public bool RequiredFirstName { get => requiredFirstName; set => SetProperty(ref requiredFirstName, value); }
        public bool RequiredLastName { get => requiredLastName; set => SetProperty(ref requiredLastName, value); }
        public PasswordQualityType PasswordQualityLevel
        {
            get => passwordQualityLevel;
            set
            {
                if (!SetProperty(ref passwordQualityLevel, value)) return;

                // These three are computed from the quality level and have no setter, so they are
                // raised here when the level changes.
                RaisePropertyChanged(() => PasswordIsInvalid);
                RaisePropertyChanged(() => CanProceedWithPassword);
                RaisePropertyChanged(() => PasswordValidationMessage);
            }
        }
        /// <summary>
        /// A password rated below Ok, or none, is refused.
        /// </summary>
        public bool PasswordIsInvalid => PasswordQualityLevel < PasswordQualityType.Ok;
        public bool CanProceedWithPassword => !PasswordIsInvalid;
        /// <summary>
        /// Empty while nothing is typed: the page then shows the password notice instead.
        /// </summary>
        public string PasswordValidationMessage => PasswordQualityLevel == PasswordQualityType.Poor ? Resources.Validation_InvalidPassword : string.Empty;
        public bool IsOTPInvalid { get => isOTPInvalid; set => SetProperty(ref isOTPInvalid, value); }
        public bool CodeWasResent { get => codeWasResent; set => SetProperty(ref codeWasResent, value); }
        public bool DisplayServerError { get => displayServerError; set => SetProperty(ref displayServerError, value); }
        public bool IsConnectivityError { get => isConnectivityError; set => SetProperty(ref isConnectivityError, value); }
        /// <summary>
        /// True once the account exists; from then on the flow only goes forward.
        /// </summary>
        public bool IsProceedRegistrationFlow { get => isProceedRegistrationFlow; set => SetProperty(ref isProceedRegistrationFlow, value); }

        #endregion

        #region Commands

        public MvxAsyncCommand AddEmailCommand { get; }
        public MvxCommand AddUserInfoCommand { get; }
        public MvxCommand<string> PasswordChangedCommand { get; }
        public MvxAsyncCommand SetNewPasswordCommand { get; }
        public MvxAsyncCommand VerifyOTPCommand { get; }
        public MvxAsyncCommand ResendOTPCommand { get; }
        public MvxAsyncCommand RedirectToSignInCommand { get; }
        public MvxAsyncCommand OpenPrivacyPolicyCommand { get; }
        public MvxAsyncCommand OpenZalrevelHelpCenterCommand { get; }

        #endregion

        #region Variables

        private RegistrationPhase registrationPhase;
        private string email, firstName, lastName, password, otpCode;
        private bool requiredEmail, isEmailInvalid, isEmailWarning, isEmailInUse, requiredFirstName, requiredLastName;
        private PasswordQualityType passwordQualityLevel;
        private bool isOTPInvalid, codeWasResent, displayServerError, isConnectivityError, isProceedRegistrationFlow;
        /// <summary>
        /// uid is set from the navigation parameter or from a new registration. registrationToken
        /// and verificationToken come only from calls made on this page.
        /// </summary>
        private string uid, registrationToken, verificationToken;

        private readonly IApiService apiService;
        private readonly IDialogService dialogService;

        #endregion

        #region Constructors

        public RegistrationViewModel(IApiService apiService, IDialogService dialogService)
        {
            this.apiService = apiService;
            this.dialogService = dialogService;

            // Steps that call the server run through RunServerStepAsync, which sets busy and hides
            // the last error. The name step is local and runs directly.
            AddEmailCommand = new MvxAsyncCommand(() => RunServerStepAsync(OnAddEmailAsync));
            AddUserInfoCommand = new MvxCommand(OnAddUserInfo);
            PasswordChangedCommand = new MvxCommand<string>(OnPasswordChanged);
            SetNewPasswordCommand = new MvxAsyncCommand(() => RunServerStepAsync(OnSetNewPasswordAsync));
            VerifyOTPCommand = new MvxAsyncCommand(() => RunServerStepAsync(OnVerifyOTPAsync));
            ResendOTPCommand = new MvxAsyncCommand(() => RunServerStepAsync(OnResendOTPAsync));
            RedirectToSignInCommand = new MvxAsyncCommand(OnRedirectToSignInAsync);
            OpenPrivacyPolicyCommand = new MvxAsyncCommand(OnOpenPrivacyPolicyAsync);
            OpenZalrevelHelpCenterCommand = new MvxAsyncCommand(OnOpenZalrevelHelpCenterAsync);
        }

        #endregion

        #region Helpers

        public override void Prepare(RegistrationParameter parameter)
        {
            // The phase is set first, because IsProceedRegistrationFlow below is derived from it.
            RegistrationPhase = parameter.RegistrationPhase;
            Email = parameter.Email;
            FirstName = parameter.FirstName;
            LastName = parameter.LastName;
            Password = parameter.Password;
            uid = parameter.UID;
            IsProceedRegistrationFlow = RegistrationPhase == RegistrationPhase.VerifyOTP;
        }

        public override Task Initialize()
        {
            // Continuing a registration from sign-in: the account exists, a code is sent at once.
            if (RegistrationPhase == RegistrationPhase.VerifyOTP)
            {
                // This call is not awaited, so the page initializes without waiting for the
                // network. A failed request shows the server error.
                RunServerStepAsync(() => RequestOTPCodeAsync()).Forget();
            }

            return base.Initialize();
        }

        /// <summary>
        /// Back steps through the phases before the account exists, then leaves the page.
        /// </summary>
        protected override Task OnGoBackAsync()
        {
            if (RegistrationPhase == RegistrationPhase.AddUserInfo || RegistrationPhase == RegistrationPhase.AddPassword)
            {
                // This relies on the phase order in the enum: one step back from AddPassword is
                // AddUserInfo, and one step back from AddUserInfo is AddEmail.
                RegistrationPhase--;
                return Task.CompletedTask;
            }

            // From AddEmail, VerifyOTP or Finished, back leaves the page, so an account that
            // already exists is never re-entered at an earlier phase.
            return base.OnGoBackAsync();
        }

        /// <summary>
        /// Busy is cleared in finally even when the step throws. The exception itself still reaches
        /// the command.
        /// </summary>
        private async Task RunServerStepAsync(Func<Task> step)
        {
            try
            {
                IsBusy = true;
                DisplayServerError = false;

                await step();
            }
            finally
            {
                IsBusy = false;
            }
        }

        private void ShowServerError()
        {
            // The connectivity flag tells the page whether to show the error as being offline or
            // as a server failure.
            IsConnectivityError = Connectivity.NetworkAccess != NetworkAccess.Internet;
            DisplayServerError = true;
        }

        private async Task OnAddEmailAsync()
        {
            AnalyticProvider.TrackEvent(AnalyticsTitle, InteractionType.Click, "Email Next Button");

            // The empty check comes first, so ValidateEmail is never called on a blank address. A
            // blank address counts as required, not as invalid.
            RequiredEmail = string.IsNullOrWhiteSpace(Email);
            IsEmailInvalid = !RequiredEmail && !Email.ValidateEmail();
            IsEmailWarning = RequiredEmail || IsEmailInvalid;
            if (IsEmailWarning) return;

            // The result has three states: null means the request failed, false means the address
            // is taken, and true moves on.
            var isAvailable = await apiService.IsEmailAvailableAsync(Email);
            if (isAvailable == null)
                ShowServerError();
            else if (isAvailable == false)
                IsEmailInUse = true;
            else
                RegistrationPhase = RegistrationPhase.AddUserInfo;
        }

        private void OnAddUserInfo()
        {
            AnalyticProvider.TrackEvent(AnalyticsTitle, InteractionType.Click, "Name Next Button");

            // Both flags are set before the check, so a missing first name and a missing last name
            // are flagged together.
            RequiredFirstName = string.IsNullOrWhiteSpace(FirstName);
            RequiredLastName = string.IsNullOrWhiteSpace(LastName);

            if (!RequiredFirstName && !RequiredLastName)
                RegistrationPhase = RegistrationPhase.AddPassword;
        }

        /// <summary>
        /// zxcvbn scores 0 to 4; 0 and 1 are both Poor.
        /// </summary>
        private void OnPasswordChanged(string newPassword)
        {
            // An empty field gives Default, so no Poor message is shown. Other scores are raised
            // to at least Poor: score 0 becomes Poor, and score 3 is cast directly. The cast
            // relies on the enum values matching the scores.
            PasswordQualityLevel = string.IsNullOrEmpty(newPassword)
                ? PasswordQualityType.Default
                : (PasswordQualityType)Math.Max((int)PasswordQualityType.Poor, Zxcvbn.Zxcvbn.MatchPassword(newPassword).Score);
        }

        private async Task OnSetNewPasswordAsync()
        {
            // A refused password returns before the analytics call, so no click is logged.
            if (!CanProceedWithPassword) return;

            AnalyticProvider.TrackEvent(AnalyticsTitle, InteractionType.Click, "Create Account Button");

            var registration = await apiService.RegisterUserAsync(Email, Password, FirstName, LastName);
            if (registration == null)
            {
                ShowServerError();
                return;
            }

            // From here the account exists. The phase moves to VerifyOTP even if the code request
            // below fails, and the user can then resend.
            uid = registration.UID;
            registrationToken = registration.RegToken;
            IsProceedRegistrationFlow = true;
            RegistrationPhase = RegistrationPhase.VerifyOTP;

            await RequestOTPCodeAsync();
        }

        private async Task<bool> RequestOTPCodeAsync()
        {
            verificationToken = await apiService.RequestOTPCodeAsync(Email, registrationToken);
            if (verificationToken == null)
                ShowServerError();

            // A failed resend sets CodeWasResent to false.
            return verificationToken != null;
        }

        private async Task OnResendOTPAsync()
        {
            AnalyticProvider.TrackEvent(AnalyticsTitle, InteractionType.Click, "Resend Code Button");

            CodeWasResent = await RequestOTPCodeAsync();
        }

        private async Task OnVerifyOTPAsync()
        {
            AnalyticProvider.TrackEvent(AnalyticsTitle, InteractionType.Click, "Verify Code Button");

            // The result has three states: false means a wrong code, null means the request
            // failed.
            var isVerified = await apiService.VerifyOTPCodeAsync(uid, verificationToken, OTPCode);
            if (isVerified == false)
            {
                IsOTPInvalid = true;
                return;
            }

            // Finalizing runs only when the code was accepted, because the null check
            // short-circuits first.
            if (isVerified == null || !await apiService.FinalizeRegistrationAsync(registrationToken, new NewZalrevelUserModel { UID = uid, Email = Email, FirstName = FirstName, LastName = LastName }))
            {
                ShowServerError();
                return;
            }

            RegistrationPhase = RegistrationPhase.Finished;
            await CloseToSignInAsync();
        }

        private Task OnRedirectToSignInAsync()
        {
            AnalyticProvider.TrackEvent(AnalyticsTitle, InteractionType.Click, "Sign In Link");

            return CloseToSignInAsync();
        }

        /// <summary>
        /// Closes the registration and opens sign-in with the address filled in.
        /// </summary>
        private async Task CloseToSignInAsync()
        {
            // The page closes first, then sign-in opens with the address this view model still
            // holds.
            await NavigationService.CloseViewAsync(this);
            await dialogService.ShowSignInAsync(true, Email);
        }

        private Task OnOpenPrivacyPolicyAsync()
        {
            AnalyticProvider.TrackEvent(AnalyticsTitle, InteractionType.Click, "Privacy Policy Link");

            return Browser.OpenAsync("https://www.vendor.example/support/customer-service/privacy-statement/");
        }

        private Task OnOpenZalrevelHelpCenterAsync()
        {
            AnalyticProvider.TrackEvent(AnalyticsTitle, InteractionType.Click, "Help Center Link");

            return Browser.OpenAsync("https://helpcenter.example/HelpCenter/s/topic/0TO0N000000ka99WAA/qcpr-apps");
        }

        #endregion
    }
}
