/*
 * Runs a two-step sign-in screen: the user enters an email, NextCommand checks it and moves to the
 * password step, and going back from the password step returns to the email step. SignInCommand
 * calls the API with a cancellable token and branches on the result. Unverified accounts are sent
 * to OTP registration, free accounts on UWP get a subscription prompt, and paid accounts must pass
 * organisation licence, seat and expiry checks. A successful sign-in stores the user in the
 * database, runtime and settings services, then saves or clears the remembered email and password.
 * It then either navigates onward or publishes a menu message. The remembered email fills the form
 * at construction and in Prepare, and Initialize loads the stored password in the background.
 */
using MvvmCross.Commands;
using MvvmCross.Plugin.Messenger;
using SkillReporter.Core.Constants;
using SkillReporter.Core.Infrastructure;
using SkillReporter.Core.Infrastructure.Extensions;
using SkillReporter.Core.Infrastructure.Messages;
using SkillReporter.Core.Models;
using SkillReporter.Core.Models.Enums;
using Zalrevel.Events.Models.Enums;
using SkillReporter.Core.Presentation.Localization;
using SkillReporter.Core.Presentation.Navigation.Parameters;
using SkillReporter.Core.Presentation.Navigation.Results;
using SkillReporter.Core.Presentation.ViewModels.Base;
using SkillReporter.Core.Services.Analytics;
using SkillReporter.Core.Services.Database;
using SkillReporter.Core.Services.Dialogs;
using SkillReporter.Core.Services.EnvironmentConfiguration;
using SkillReporter.Core.Services.Network;
using SkillReporter.Core.Services.Runtime;
using SkillReporter.Core.Services.Secure;
using SkillReporter.Core.Services.Settings;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;
using DeviceInfo = Xamarin.Essentials.DeviceInfo;

namespace SkillReporter.Core.Presentation.ViewModels.SignIn
{
    /// <summary>
    /// The navigation parameter supplies the email to prefill and whether a successful sign-in
    /// should navigate to the main flow or only publish a menu message.
    /// </summary>
    public class SignInViewModel : BaseViewModel<SignInParameter>
    {
        #region Properties

        public override string Title
        {
            get => title;
            set
            {
                // The comparison ignores case, so a title that differs only in letter case raises
                // no change notification.
                if (string.Equals(title, value, StringComparison.CurrentCultureIgnoreCase)) return;

                title = value;
                RaisePropertyChanged(() => Title);
            }
        }
        public override string AnalyticsTitle => "Sign In View";
        /// <summary>
        /// Set when the API returns nothing, when the result has no user, or when any exception
        /// other than cancellation is thrown; cleared at the start of each sign-in attempt.
        /// </summary>
        public bool IsFormInvalid
        {
            get => isFormInvalid;
            set
            {
                if (isFormInvalid == value) return;

                SetProperty(ref isFormInvalid, value);
            }
        }
        /// <summary>
        /// Set when a paid user's organisation service is not both active and valid; cleared at the
        /// start of each attempt.
        /// </summary>
        public bool IsInvalidLicense
        {
            get => isInvalidLicense;
            set
            {
                if (isInvalidLicense == value) return;

                SetProperty(ref isInvalidLicense, value);
            }
        }
        /// <summary>
        /// Set when a paid user's licence has no valid seat, before the seat prompt is shown;
        /// cleared at the start of each attempt.
        /// </summary>
        public bool NoAvailableSeats
        {
            get =>  noAvailableSeats;
            set
            {
                if (noAvailableSeats == value) return;

                SetProperty(ref noAvailableSeats, value);
            }
        }
        /// <summary>
        /// Read fresh on every access. OnInternetConnectivityChanged raises the change so that
        /// bindings read it again, and sign-in returns silently while it is false.
        /// </summary>
        public bool IsInternetConnected => Connectivity.NetworkAccess == NetworkAccess.Internet;
        public string Email
        {
            get => email;
            set
            {
                // The comparison ignores case, so an edit that only changes letter case is dropped
                // and the earlier casing stays.
                if (string.Equals(email, value, StringComparison.CurrentCultureIgnoreCase)) return;

                // CanSignIn and IsEmailValid are computed from Email and have no backing field, so
                // they are notified here by hand, only when the value really changed.
                var isEmailChanged = SetProperty(ref email, value);

                if (isEmailChanged)
                {
                    IsEmailWarning = false;
                    RaisePropertyChanged(() => CanSignIn);
                    RaisePropertyChanged(() => IsEmailValid);
                }
            }
        }
        public string Password
        {
            get => password;
            set
            {
                // An ordinal comparison is used, so a password that differs only in letter case
                // counts as a change.
                if (string.Equals(password, value, StringComparison.Ordinal)) return;

                var isPasswordChanged = SetProperty(ref password, value);

                if (isPasswordChanged)
                {
                    IsPasswordWarning = false;
                    RaisePropertyChanged(() => CanSignIn);
                    RaisePropertyChanged(() => IsPassowrdValid);
                }
            }
        }
        /// <summary>
        /// Computed on every read and notified from the Email and Password setters; OnSignInAsync
        /// checks it before calling the API.
        /// </summary>
        public bool CanSignIn => IsEmailValid && IsPassowrdValid;
        public bool IsEmailValid => Email.ValidateEmail();
        /// <summary>
        /// The IsNullOrWhiteSpace test decides the result: a password of spaces fails, while one
        /// with at least one visible character passes. Length and content are not checked
        /// otherwise.
        /// </summary>
        public bool IsPassowrdValid => !string.IsNullOrEmpty(Password) && !string.IsNullOrWhiteSpace(Password) && Password.Length > 0;
        /// <summary>
        /// Starts true when an email was remembered. OnToggleRememberUser flips it, and a
        /// successful sign-in uses it to decide whether to keep or wipe the stored credentials.
        /// </summary>
        public bool IsRememberUser { get => isRememberUser; set { if (isRememberUser == value) return; SetProperty(ref isRememberUser, value); } }
        /// <summary>
        /// True on the email step and false on the password step. The constructor sets it true,
        /// OnNext sets it false, and OnGoBackAsync sets it true again.
        /// </summary>
        public bool IsEmailEntry
        {
            get => isEmailEntry;
            set
            {
                if (isEmailEntry == value) return;

                isEmailEntry = value;
                RaisePropertyChanged(() => IsEmailEntry);
            }
        }
        /// <summary>
        /// Set by OnNext when the email fails validation; any real change to Email clears it.
        /// </summary>
        public bool IsEmailWarning
        {
            get => isEmailWarning;
            set
            {
                if (isEmailWarning == value) return;

                isEmailWarning = value;
                RaisePropertyChanged(() => IsEmailWarning);
            }
        }
        /// <summary>
        /// Set by OnSignInAsync when the password is invalid; any real change to Password clears
        /// it.
        /// </summary>
        public bool IsPasswordWarning
        {
            get => isPasswordWarning;
            set
            {
                if (isPasswordWarning == value) return;

                isPasswordWarning = value;
                RaisePropertyChanged(() => IsPasswordWarning);
            }
        }

        #endregion

        #region Commands

        public MvxAsyncCommand SignInCommand { get; }
        public MvxCommand CancelSignInCommand { get; }
        public MvxAsyncCommand RecoverPasswordCommand { get; }
        public MvxAsyncCommand ShowPrivacyPolicyCommand { get; }
        public MvxAsyncCommand ShowTermsAndConditionsCommand { get; }
        public MvxCommand ToggleRememberUserCommand { get; }
        public MvxCommand NextCommand { get; }

        #endregion

        #region Variables

        // Variables
        private const string AnnuallyPackageId = "YOUR_ANNUAL_PACKAGE_ID";
        private string title = Resources.Sign_In;
        private string email, password;
        /// <summary>
        /// hasNavigateToMain comes from Prepare and picks, after a successful sign-in, between
        /// navigating to another screen and publishing a SelectMenuMessage.
        /// </summary>
        private bool isFormInvalid, isInvalidLicense, noAvailableSeats, isRememberUser, hasNavigateToMain;
        /// <summary>
        /// Replaced with a new source on every attempt. OnCancelSignIn cancels the latest one, and
        /// it stays null until the first attempt.
        /// </summary>
        private CancellationTokenSource signInCancellationToken;
        private bool isEmailEntry;
        private bool isEmailWarning;
        private bool isPasswordWarning;

        // Services
        private readonly IApiService apiService;
        private readonly ISettingService settingService;
        private readonly IRuntimeValuesService runtimeValuesService;
        private readonly ISecureService secureService;
        private readonly IDialogService dialogService;
        private readonly IEnvironmentConfigurationService configurationService;
        private readonly IDatabaseService databaseService;
        private readonly IMvxMessenger mvxMessenger;

        #endregion

        #region Constructors

        // Constructor
        public SignInViewModel(IApiService apiService, ISettingService settingService, IDialogService dialogService, IEnvironmentConfigurationService configurationService, IMvxMessenger mvxMessenger, IDatabaseService databaseService, ISecureService secureService, IRuntimeValuesService runtimeValuesService)
        {
            this.apiService = apiService;
            this.settingService = settingService;
            this.dialogService = dialogService;
            this.configurationService = configurationService;
            this.mvxMessenger = mvxMessenger;
            this.databaseService = databaseService;
            this.secureService = secureService;
            this.runtimeValuesService = runtimeValuesService;

            // Commands
            SignInCommand = new MvxAsyncCommand(OnSignInAsync);
            CancelSignInCommand = new MvxCommand(OnCancelSignIn);
            RecoverPasswordCommand = new MvxAsyncCommand(OnRecoverPasswordAsync);
            ShowPrivacyPolicyCommand = new MvxAsyncCommand(OnShowPrivacyPolicyAsync);
            ShowTermsAndConditionsCommand = new MvxAsyncCommand(OnShowTermsAndConditionsAsync);
            ToggleRememberUserCommand = new MvxCommand(OnToggleRememberUser);
            NextCommand = new MvxCommand(OnNext);

            // Prefills the email from settings. IsRememberUser is then derived from whether a
            // remembered email exists, so a blank or whitespace value leaves it off.
            Email = this.settingService.RememberedUserEmail;
            IsRememberUser = !string.IsNullOrWhiteSpace(this.settingService.RememberedUserEmail);
            // The screen always opens on the email step.
            IsEmailEntry = true;
        }

        #endregion

        #region Helpers

        public override void Prepare(SignInParameter parameter)
        {
            hasNavigateToMain = parameter.NavigateToMain;
            // A parameter email with visible text wins; a null, empty or whitespace one falls back
            // to the remembered email, which may overwrite what the constructor set.
            Email = string.IsNullOrWhiteSpace(parameter.Email) ? settingService.RememberedUserEmail : parameter.Email;
        }
        public override Task Initialize()
        {
            // Runs without being awaited, so initialization does not wait on secure storage. The
            // password arrives later through the Password setter, which also refreshes CanSignIn.
            LoadFromSecureStorage().Forget();

            return base.Initialize();
        }

        /// <summary>
        /// Logs the tap, then opens the reset-password screen with the back label as its parameter.
        /// </summary>
        protected virtual Task OnRecoverPasswordAsync()
        {
            AnalyticProvider.TrackEvent(AnalyticsTitle, InteractionType.Tap, "Recover Password Button", EventType.Transform);

            return NavigationService.NavigateResetPasswordAsync(Resources.Back);
        }

        /// <summary>
        /// The handler added to the static Connectivity event must be removed in Unsubscribe, or
        /// the event keeps this view model referenced.
        /// </summary>
        protected override void Subscribe()
        {
            Connectivity.ConnectivityChanged += OnInternetConnectivityChanged;
            base.Subscribe();
        }
        protected override Task OnGoBackAsync()
        {
            // On the password step, Back returns to the email step instead of leaving the screen.
            if (!IsEmailEntry)
            {
                IsEmailEntry = true;
                return Task.CompletedTask;
            }

            return base.OnGoBackAsync();
        }
        protected override void Unsubscribe()
        {
            Connectivity.ConnectivityChanged -= OnInternetConnectivityChanged;
            base.Unsubscribe();
        }

        private async Task LoadFromSecureStorage()
        {
            // Loads only when remembering is on and nothing has been typed yet, so a password the
            // user has already entered is never overwritten.
            if (IsRememberUser && string.IsNullOrWhiteSpace(this.Password))
            {
                Password = await secureService.GetAsync("Password");
            }
        }
        private void OnInternetConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
           RaisePropertyChanged(() => IsInternetConnected);
        }
        private async Task OnSignInAsync()
        {
            // The password warning is raised before the connectivity check, so an invalid password
            // is flagged even when offline.
            if (!IsPassowrdValid)
                IsPasswordWarning = true;

            if (!CanSignIn || !IsInternetConnected)
                return;

            AnalyticProvider.TrackEvent(AnalyticsTitle, InteractionType.Tap, "SignIn Button", EventType.Transform);

            try
            {
                IsBusy = true;
                IsFormInvalid = false;
                IsInvalidLicense = false;
                NoAvailableSeats = false;

                // Resets the environment configuration before each call; SetFreeRoleForUser later
                // changes its SubscriptionVersion for users without a seat.
                configurationService.SetDefault();

                signInCancellationToken = new CancellationTokenSource();
                var res = await apiService.AuthorizeAsync(Email, Password, signInCancellationToken.Token);

                if (res == null)
                {
                    IsFormInvalid = true;
                    return;
                }

                var user = res.UserData;
                // An unverified account opens registration at the OTP phase, prefilled with the
                // typed credentials and the user's id and names, then leaves this screen once the
                // dialog completes.
                if (res.State == AuthorizationState.NotVerified)
                {
                    await dialogService.ShowSignUpAsync(new RegistrationParameter(RegistrationPhase.VerifyOTP)
                    {
                        Email = Email,
                        UID = user.Id,
                        Password = Password,
                        FirstName = user.FirstName,
                        LastName = user.LastName
                    });
                    await GoBack.ExecuteAsync();
                }
                else if (user != null)
                {
                    // Free accounts cannot sign in on UWP. Positive opens the subscription page
                    // using the last space-separated part of the stored token, so "Bearer abc"
                    // becomes "abc". Negative goes back, any other result stays here, and no
                    // sign-in state is saved on any path.
                    if (Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.UWP && user.IsFree())
                    {
                        var resultAlertType = await dialogService.ShowPromptAsync(Resources.DialogView_OnlyProAvailalbe_Title, Resources.DialogView_OnlyProAvailalbe_Description, Resources.DialogView_OnlyProAvailalbe_Subscribe_Button, Resources.Cancel, AlertObjectViewType.Warning);

                        if (resultAlertType == ResultAlertType.Positive)
                        {
                            var token = await secureService.GetAsync("AuthenticationToken");
                            if (token != null)
                            {
                                token = token.Split(' ').Last();
                                await Browser.OpenAsync(RestConstants.ImpersonateUserURI(token, AnnuallyPackageId));
                            }
                        }
                        else if (resultAlertType == ResultAlertType.Negative)
                        {
                             await GoBack.ExecuteAsync();
                        }
                        return;
                    }

                    // Paid accounts are checked in this order: organisation service active and
                    // valid, then seat, then expiry. Free accounts skip straight to saving.
                    if (!user.IsFree())
                    {
                        if (user?.OrganizationService?.IsActive == true && 
                            user?.OrganizationService?.IsValid == true)
                        {
                            if (user.HasValidSeat)
                            {
                                // A negative result means the expiration date is earlier than
                                // local now, so the expiry dialog is shown and sign-in stops. The
                                // expiry is checked only for users who hold a valid seat.
                                if (System.DateTime.Compare((System.DateTime)user.OrganizationService.ExpirationDate, System.DateTime.Now) < 0)
                                {
                                    var message = string.Format(Resources.SignInView_LicenseExpired_Description1_Mask, AppInfo.Name);

                                    await dialogService.ShowInfoAsync(
                                                Resources.SignInView_LicenseExpired_Title,
                                                message + "\n\n" + Resources.SignInView_LicenseExpired_Description2,
                                                Resources.Okay,
                                                AlertType.Warning);
                                    return;
                                }
                            }
                            else
                            {
                                // After the seat prompt, false goes back and ends the attempt,
                                // while true continues the sign-in, possibly with the user
                                // switched to the free role.
                                NoAvailableSeats = true;
                                if (await CheckValidSeatForUser(user) == false)
                                {
                                    await GoBack.ExecuteAsync();
                                    return;
                                }
                            }
                        }
                        else
                        {
                            IsInvalidLicense = true;
                            return;
                        }
                    }

                    // From here the attempt counts as successful: the user is written to the
                    // database, analytics, runtime values and settings, and the per-user settings
                    // are then loaded by the user's id.
                    await databaseService.UpdateUser(user);

                    AnalyticProvider.UserId = user.Id;
                    runtimeValuesService.User = user;
                    settingService.IsFreeUser = user.IsFree();
                    settingService.IsUserLogIn = true;

                    var settingModel = await databaseService.GetUserSettingAsync(user.Id);
                    settingService.SetUserSetting(settingModel, user.Id);

                    settingService.IsLearnerUser = false;
                    settingService.ApiCheckedUserDate = DateTime.UtcNow.ConvertToGregorianCalendar();

                    // Remembering stores the email in settings and the password in secure storage.
                    // Otherwise both are cleared, so nothing is prefilled on the next visit.
                    if (IsRememberUser)
                    {
                        settingService.RememberedUserEmail = Email;
                        await secureService.SetAsync("Password", Password);
                    }
                    else
                    {
                        settingService.RememberedUserEmail = string.Empty;
                        secureService.Remove("Password");
                    }

                    // With navigation requested, paid users go to beta info, and free users go to
                    // the main screen if what's-new has been shown, otherwise to what's-new.
                    // Without it, only the Training menu message is published.
                    if (hasNavigateToMain)
                    {
                        if (settingService.IsFreeUser == false)
                            await NavigationService.NavigateBetaInfoAsync();
                        else if (settingService.HasWhatsNewShown)
                            await NavigationService.NavigateMainAsync();
                        else await NavigationService.NavigateWhatsNewAsync();
                    }
                    else mvxMessenger.Publish(new SelectMenuMessage(this, MenuType.Training));

                    user = null;
                }
                else
                {
                    IsFormInvalid = true;
                }
            }
            catch (OperationCanceledException) { }
            catch (Exception exception)
            {
                IsFormInvalid = true;
                CrashAnalyticsService.Instance.TrackError(exception);
            }
            finally
            {
                // Runs on every path, including the early returns inside the try, so the busy
                // indicator is always cleared.
                IsBusy = false;
            }   
        }
        

        /// <summary>
        /// Looks only at the first member of the first service, and returns false when none exists.
        /// "User" role: Positive switches to free and continues, Negative returns false, anything
        /// else throws a cancellation. "Admin" role: Upgrade opens the subscription page in the
        /// background and returns false, Continue switches to free, anything else throws a
        /// cancellation. Any other role name returns true with no change.
        /// </summary>
        private async Task<bool> CheckValidSeatForUser(UserData user)
        {
            var member = user.Services?.FirstOrDefault()?.Members?.FirstOrDefault();
            if (member == null)
                return false;

            if (member.Role.Name == "User")
            {
                var result = await dialogService.ShowPromptAsync(Resources.Warning, Resources.SignInView_Seat_Warning_User, Resources.Continue, Resources.Cancel, AlertObjectViewType.Warning);
                if (result == ResultAlertType.Positive)
                {
                    SetFreeRoleForUser(user);
                    return true;
                }
                if (result == ResultAlertType.Negative)
                {
                    return false;
                }
                throw new OperationCanceledException();
            }

            if (member.Role.Name == "Admin")
            {
                var result = await dialogService.ShowPromptAsync(Resources.Warning, Resources.SignInView_Seat_Warning_Admin, Resources.Upgrade, Resources.Continue, AlertObjectViewType.Warning);
                if (result == ResultAlertType.Positive)
                {
                    NavigateToProSubscription(user).Forget();
                    return false;
                }
                if (result == ResultAlertType.Negative)
                {
                    SetFreeRoleForUser(user);
                    return true;
                }
                throw new OperationCanceledException();
            }

            return true;
        }

        /// <summary>
        /// Fire-and-forget from the seat prompt. It keeps IsBusy set while it fetches the token and
        /// opens the browser, and records errors instead of rethrowing because no caller awaits it.
        /// </summary>
        private async Task NavigateToProSubscription(UserData user)
        {
            try
            {
                IsBusy = true;

                var token = await secureService.GetAsync("AuthenticationToken");
                var url = RestConstants.ImpersonateUserURI(token.Split(' ').Last(), AnnuallyPackageId);
                // Shows a warning and stops when the built URI is empty.
                if (String.IsNullOrEmpty(url))
                {
                    await dialogService.ShowInfoAsync(Resources.Warning, "Impersonate User Id is empty..", "Ok", AlertType.Warning);
                    return;
                }

                // iOS uses the external browser; every other platform uses the system-preferred
                // mode.
                await Browser.OpenAsync(url, DeviceInfo.Platform == DevicePlatform.iOS ? BrowserLaunchMode.External : BrowserLaunchMode.SystemPreferred);
            }
            catch (Exception exception)
            {
                CrashAnalyticsService.Instance.TrackError(exception);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Marks the organisation service free, switches the configuration to FreeWithLogin and
        /// sets the free-user flag, letting a user without a seat continue through OnSignInAsync.
        /// </summary>
        private void SetFreeRoleForUser(UserData user)
        {
            user.OrganizationService.IsFree = true;
            configurationService.Configuration.SubscriptionVersion = SubscriptionVersion.FreeWithLogin;
            SettingService.IsFreeUser = true;
        }
        private void OnCancelSignIn()
        {
            AnalyticProvider.TrackEvent(AnalyticsTitle, InteractionType.Tap, "Cancel Button", EventType.Transform);

            // Null before the first attempt. Cancelling reaches the API call through its token,
            // and the resulting cancellation ends in the empty catch.
            signInCancellationToken?.Cancel();
        }
        private Task OnShowPrivacyPolicyAsync()
        {
            AnalyticProvider.TrackEvent(AnalyticsTitle, InteractionType.Tap, "Privacy Policy Button", EventType.Transform);

            return Browser.OpenAsync("https://www.vendor.example/support/customer-service/privacy-statement/");
        }
        private Task OnShowTermsAndConditionsAsync()
        {
            AnalyticProvider.TrackEvent(AnalyticsTitle, InteractionType.Tap, "Terms And Conditions Button", EventType.Transform);

            return Browser.OpenAsync("https://files.vendor.example/software/release/TermsAndConditions_en.pdf");
        }

        /// <summary>
        /// Turning remembering off clears the stored email at once; the stored password is removed
        /// only by the next successful sign-in.
        /// </summary>
        private void OnToggleRememberUser()
        {
            IsRememberUser = !IsRememberUser;
            if (!IsRememberUser)
                settingService.RememberedUserEmail = string.Empty;

            AnalyticProvider.TrackEvent(AnalyticsTitle, InteractionType.Tap, "Remember Check Box", EventType.Transform);
        }
        private void OnNext()
        {
            if (!IsEmailValid)
            {
                IsEmailWarning = true;
                return;
            }

            // When a remembered email exists and a different one was typed, the remembered email,
            // the stored password and the typed password are all cleared, so one account's saved
            // password is never offered for another. The comparison is case-sensitive.
            if (!string.IsNullOrEmpty(settingService.RememberedUserEmail) &&
                Email != settingService.RememberedUserEmail)
            {
                settingService.RememberedUserEmail = string.Empty;
                // Not awaited; the step change below does not wait for secure storage.
                secureService.SetAsync("Password", string.Empty).Forget();
                Password = string.Empty;
            }

            IsEmailEntry = false;
        }
        #endregion
    }
}
