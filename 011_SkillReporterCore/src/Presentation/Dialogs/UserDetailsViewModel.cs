/*
 * Dialog showing the signed-in user's name, email and subscription state, all read live from the
 * runtime user on each get. The trial and paid flags come from the user's organization service;
 * the trial flag is also suppressed in RQI configurations. The remaining-days text chooses an
 * expiration date by trial state and never shows fewer than one day. The negative button starts a
 * guarded sign-out confirmation, the positive button closes the dialog, and Manage Account logs an
 * analytics event before opening a browser page.
 */
using System;
using System.Threading.Tasks;
using MvvmCross.Commands;
using Xamarin.Essentials;
using SkillReporter.Core.Infrastructure;
using SkillReporter.Core.Infrastructure.Extensions;
using SkillReporter.Core.Presentation.ViewModels.Base;
using SkillReporter.Core.Presentation.Localization;
using SkillReporter.Core.Models.Enums;
using SkillReporter.Core.Services.Analytics;
using SkillReporter.Core.Services.Dialogs;
using SkillReporter.Core.Services.Runtime;
using SkillReporter.Core.Services.Settings;
using SkillReporter.Core.Services.EnvironmentConfiguration;

namespace SkillReporter.Core.Presentation.Dialogs
{
    public class UserDetailsViewModel : BaseDialogViewModel
    {
        //Variables

        private readonly IDialogService dialogService;
        private readonly IEnvironmentConfigurationService configurationService;
        private readonly IRuntimeValuesService runtimeValuesService;
        private readonly ISettingService settingService;

        /// <summary>
        /// Starts as the localized account-information title.
        /// </summary>
        private string _titleText = Resources.UserDetailsView_Account_Information;

        //Properties

        public override string AnalyticsTitle => "User Details View";

        /// <summary>
        /// Raises a notification only when the new title differs by ordinal comparison.
        /// </summary>
        public override string Title 
        { 
            get => _titleText;
            set
            {
                if (string.Equals(_titleText, value))
                    return;
                _titleText = value;
                RaisePropertyChanged(() => Title);
            }
        }

        /// <summary>
        /// FullName and Email are null when no user is signed in.
        /// </summary>
        public string FullName => runtimeValuesService.User?.FullName;

        public string Email => runtimeValuesService.User?.Email;

        /// <summary>
        /// True only for a valid trial organization outside RQI configurations.
        /// </summary>
        public bool IsTrial => runtimeValuesService.User?.OrganizationService != null
            && runtimeValuesService.User.OrganizationService.IsValid
            && runtimeValuesService.User.OrganizationService.IsTrial
            && !configurationService.Configuration.IsRQI;

        /// <summary>
        /// Unlike IsTrial, this ignores IsRQI, so in RQI a valid trial organization makes both
        /// flags false.
        /// </summary>
        public bool IsPaid => runtimeValuesService.User?.OrganizationService != null
                && runtimeValuesService.User.OrganizationService.IsValid
                && !runtimeValuesService.User.OrganizationService.IsTrial;

        public string DaysToFinishTrialPeriod
        {
            get
            {
                // During a trial the trial expiration date is used, falling back to the general
                // expiration date; otherwise only the general one counts. A missing date or user
                // makes diff null.
                var diff = (IsTrial
                ? runtimeValuesService.User?.OrganizationService?.TrialExpirationDate ?? runtimeValuesService.User?.OrganizationService?.ExpirationDate
                : runtimeValuesService.User?.OrganizationService?.ExpirationDate) - DateTime.UtcNow.ConvertToGregorianCalendar();
                // Clamps to at least 1, so 0.4 days or an expired date both show 1. A null diff
                // fails the comparison and stays null, which formats as empty text.
                var days = diff?.TotalDays < 1 ? 1 : diff?.TotalDays;

                // Format "0" rounds, so 12.6 days shows as 13. The non-trial branch also shows the
                // expiration date in local time as dd.MM.yyyy.
                if (IsTrial)
                    return $"{days:0} {Resources.MenuView_Finish_Trial_Period}";
                else
                    return string.Format(
                        Resources.UserDetailsView_Validation_Days_Mask,
                        days?.ToString("0"),
                        runtimeValuesService.User?.OrganizationService?.ExpirationDate?.ToLocalTime().ToString("dd.MM.yyyy"));
            }
        }

        public MvxAsyncCommand ManageAccountCommand { get; }

        //Constructor

        public UserDetailsViewModel(
            //Services
            IDialogService dialogService,
            IEnvironmentConfigurationService configurationService,
            IRuntimeValuesService runtimeValuesService,
            ISettingService settingService)
        {
            this.dialogService = dialogService;
            this.configurationService = configurationService;
            this.runtimeValuesService = runtimeValuesService;
            this.settingService = settingService;

            ManageAccountCommand = new MvxAsyncCommand(OnManageAccountAsync);
        }

        //Methods

        protected override void OnNegativeTap()
        {
            base.OnNegativeTap();
            // The sign-out flow runs without being awaited, so the tap handler returns at once.
            ShowSignOut().Forget();
        }

        protected override Task OnPositiveTapAsync()
        {
            base.OnPositiveTapAsync();
            return GoBack.ExecuteAsync();
        }

        private Task OnManageAccountAsync()
        {
            // Logs the tap as an analytics event before leaving the app; IsDebug chooses between
            // the test account page and the production one.
            AnalyticProvider.TrackEvent(AnalyticsTitle, Zalrevel.Events.Models.Enums.InteractionType.Tap, "Manage Account Button", Zalrevel.Events.Models.Enums.EventType.ClickedOnApplicationLogInOut);
            return Browser.OpenAsync(IsDebug
                ? "https://connect-test.vendor.example"
                : "https://account.vendor.example");
        }

        private async Task ShowSignOut()
        {
            try
            {
                // Ignores repeated taps while a sign-out prompt is already in progress.
                if (IsBusy)
                    return;

                try
                {
                    IsBusy = true;

                    // A false result means the user declined, and the finally block still clears
                    // IsBusy.
                    var result = await dialogService.ShowSignOutAsync();
                    if (!result)
                        return;

                    // A 500 ms pause separates closing the confirmation dialog from running
                    // SingOutCommand.
                    await Task.Delay(500);
                    await SingOutCommand.ExecuteAsync();
                }
                finally
                {
                    // Resets on every path, so a failed or cancelled sign-out does not block later
                    // attempts.
                    IsBusy = false;
                }
            }
            catch (Exception ex)
            {
                // Failures are reported and then rethrown to the caller.
                AsyncErrorHandler.HandleException(ex);
                throw;
            }
        }
    }
}
