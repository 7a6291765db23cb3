/*
 * Drives the side menu. It builds the list of MenuItemViewModel entries, flags the selected one,
 * and turns each new selection into a navigation call followed by a message asking the menu to
 * hide. Selection comes either from the view through SelectMenuCommand or from elsewhere through
 * SelectMenuMessage, and both paths end in the SelectedMenuItem setter. ToggleEnableMenuMessage
 * sets IsEnable, which is copied onto each item's IsAvailable. Initialize must run before the menu
 * is usable, since it fills MenuItemSource, selects Training and registers the messenger
 * subscriptions.
 */
using Zalrevel.Events.Models.Enums;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using SkillReporter.Core.Constants;
using SkillReporter.Core.Infrastructure.Extensions;
using SkillReporter.Core.Infrastructure.Messages;
using SkillReporter.Core.Models;
using SkillReporter.Core.Models.Enums;
using SkillReporter.Core.Presentation.Localization;
using SkillReporter.Core.Presentation.ViewModels.Base;
using SkillReporter.Core.Presentation.ViewModels.Main.Items;
using SkillReporter.Core.Services.Analytics;
using SkillReporter.Core.Services.Dialogs;
using SkillReporter.Core.Services.Database;
using SkillReporter.Core.Services.Runtime;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms.Internals;
using SkillReporter.Core.Services.EnvironmentConfiguration;

namespace SkillReporter.Core.Presentation.ViewModels.Main
{
    public class MenuViewModel : BaseViewModel
    {
        #region variables
        private readonly IDialogService dialogService;
        private readonly IEnvironmentConfigurationService configurationService;
        private readonly IDatabaseService databaseService;
        private readonly IRuntimeValuesService runtimeValuesService;

        private string _title = Resources.MenuView_Title;
        private MenuItemViewModel selectedMenuItem;
        private bool isEnable;
        /// <summary>
        /// The subscription tokens are kept in fields because the subscriptions use weak
        /// references, and MvvmCross drops a subscription once its token is collected.
        /// </summary>
        private MvvmCross.Plugin.Messenger.MvxSubscriptionToken selectMenuToken;
        private MvvmCross.Plugin.Messenger.MvxSubscriptionToken toggleEnableMenuToken;
        #endregion
        #region properties

        public override string AnalyticsTitle => "Menu";

        public override string Title
        {
            get => _title;
            set
            {
                if (string.Equals(_title, value))
                {
                    return;
                }

                _title = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Combines the localized label with the installed app version reported by
        /// Xamarin.Essentials VersionTracking.
        /// </summary>
        public string AppVersion => $"{Resources.MenuView_Version} {VersionTracking.CurrentVersion}";

        /// <summary>
        /// LoadUserData raises a change notification for this property after it loads the user
        /// data.
        /// </summary>
        public string UserFullName => runtimeValuesService.User?.FullName;

        public MenuItemViewModel SelectedMenuItem
        {
            get => selectedMenuItem;
            set
            {
                // Re-selecting the current item returns here, so it neither navigates again nor
                // hides the menu.
                if (Equals(selectedMenuItem, value))
                {
                    return;
                }

                // The previous item is cleared before the swap, so only the new item shows as
                // selected.
                if (selectedMenuItem != null)
                {
                    selectedMenuItem.IsSelected = false;
                }

                // SetProperty returns true only when the value changed. Navigation is started
                // without being awaited, so the setter returns before the new page is shown.
                if (SetProperty(ref selectedMenuItem, value))
                {
                    NavigationToViewModel(selectedMenuItem.MenuType).Forget();
                }

                selectedMenuItem.IsSelected = true;
            }
        }

        public MvxObservableCollection<MenuItemViewModel> MenuItemSource { get; } = new MvxObservableCollection<MenuItemViewModel>();

        public bool IsEnable
        {
            get => isEnable;
            set
            {
                if (isEnable == value)
                {
                    return;
                }

                SetProperty(ref isEnable, value);

                // Pushes the new state onto every item already in MenuItemSource. Items added
                // later keep their own value until IsEnable changes again.
                MenuItemSource.ForEach(item => item.IsAvailable = isEnable);
            }
        }

        /// <summary>
        /// True only when the user's organization service is valid and marked as trial, and the
        /// configuration is not RQI.
        /// </summary>
        public bool IsTrial => runtimeValuesService.User?.OrganizationService is { IsValid: true, IsTrial: true } && !configurationService.Configuration.IsRQI;

        public string DaysToFinishTrialPeriod
        {
            get
            {
                if (!IsTrial)
                {
                    return string.Empty;
                }

                // ?? binds tighter than ?:, so outside RQI the trial expiration date is used, with
                // the general expiration date as the fallback when it is null.
                var finishDateTime = configurationService.Configuration.IsRQI ? AppConstants.RqiExpirationDate : runtimeValuesService.User?.OrganizationService?.TrialExpirationDate
                                     ?? runtimeValuesService.User?.OrganizationService?.ExpirationDate;

                // This is null when no finish date is found. In that case the comparison below is
                // false and the formatted number comes out empty.
                var remainingDayAsFullNumber = (finishDateTime - DateTime.UtcNow.ConvertToGregorianCalendar())?.TotalDays;


                // Values below one day, including negative ones after expiry, are shown as 1. For
                // example, 3.6 days prints as 4 through the 0 format.
                remainingDayAsFullNumber = remainingDayAsFullNumber < 1 ? 1 : remainingDayAsFullNumber;

                return $"{remainingDayAsFullNumber:0} {Resources.MenuView_Finish_Trial_Period}";
            }
        }

        /// <summary>
        /// False for FreeNoLogin and ProNoLogin, and true for every other subscription version.
        /// </summary>
        public bool IsUserDetailsAvailable => configurationService.Configuration.SubscriptionVersion != SubscriptionVersion.FreeNoLogin &&
                                              !(configurationService.Configuration.SubscriptionVersion == SubscriptionVersion.ProNoLogin);
        #endregion

        #region commands

        public MvxAsyncCommand NavigateUserDetailsCommand { get; }

        public MvxCommand CloseCommand { get; }

        public MvxCommand<MenuItemViewModel> SelectMenuCommand { get; }

        #endregion
        #region constructor

        public MenuViewModel(IDialogService dialogService,
                             IEnvironmentConfigurationService configurationService,
                             IDatabaseService databaseService,
                             IRuntimeValuesService runtimeValuesService)
        {
            this.dialogService = dialogService;
            this.configurationService = configurationService;
            this.databaseService = databaseService;
            this.runtimeValuesService = runtimeValuesService;

            NavigateUserDetailsCommand = new MvxAsyncCommand(OnNavigateUserDetailsAsync);
            CloseCommand = new MvxCommand(OnClose);
            SelectMenuCommand = new MvxCommand<MenuItemViewModel>(OnSelectMenu);
        }

        #endregion
        #region methods

        /// <summary>
        /// User data loads in the background while the menu is built, so UserFullName may change
        /// after Initialize returns.
        /// </summary>
        public override Task Initialize()
        {
            LoadUserData().Forget();

            InitializeMenu();

            selectMenuToken = Messenger.Subscribe<SelectMenuMessage>(OnSelectedMenuMessage,MvvmCross.Plugin.Messenger.MvxReference.Weak);
            toggleEnableMenuToken = Messenger.Subscribe<ToggleEnableMenuMessage>(OnToggleAvailabilityMenuMessage, MvvmCross.Plugin.Messenger.MvxReference.Weak);

            return base.Initialize();
        }

        private void InitializeMenu()
        {
            MenuItemSource.Add(new MenuItemViewModel(Resources.TrainingView_Title, MenuType.Training));
            MenuItemSource.Add(new MenuItemViewModel(Resources.ResultsView_Title, MenuType.Results));
            MenuItemSource.Add(new MenuItemViewModel(Resources.SettingsView_Title, MenuType.Settings));
            MenuItemSource.Add(new MenuItemViewModel(Resources.MenuView_Item_Devices, MenuType.Devices));
            MenuItemSource.Add(new MenuItemViewModel(Resources.MenuView_Item_Help, MenuType.Help));
            if (IsDebug)
            {
                MenuItemSource.Add(new MenuItemViewModel("Developer", MenuType.Developer));
            }

            // This goes through the SelectedMenuItem setter, so building the menu also navigates
            // to the training page and publishes its messages.
            SelectedMenuItem = MenuItemSource.FirstOrDefault(i => i.MenuType == MenuType.Training);

            // isEnable starts false, so this assignment counts as a change and marks every item
            // available.
            IsEnable = true;
        }

        private async Task LoadUserData()
        {
            // Loads only when no user is held in memory but the settings report a logged-in
            // session. The user id may be null if no user is stored, and it is passed on as is.
            if (runtimeValuesService.User == null && SettingService.IsUserLogIn)
            {
                var user = await databaseService.LoadUserAsync();
                var userSetting = await databaseService.GetUserSettingAsync(user?.Id);

                SettingService.SetUserSetting(userSetting, user?.Id);

                await RaisePropertyChanged(nameof(UserFullName));
            }
        }

        private void OnSelectedMenuMessage(SelectMenuMessage message)
        {
            var menuItem = MenuItemSource.FirstOrDefault(m => m.MenuType == message.MenuType);

            // Messages naming a type that is not in the list, such as Developer when IsDebug is
            // false, are ignored.
            if (menuItem == null)
            {
                return;
            }

            SelectedMenuItem = menuItem;
        }

        private void OnToggleAvailabilityMenuMessage(ToggleEnableMenuMessage obj)
        {
            IsEnable = obj.IsEnable;
        }

        #endregion
        #region navigation

        private Task NavigationToViewModel(MenuType menuType)
        {
            try
            {
                // The current menu type is announced before navigation starts.
                Messenger.Publish(new CurrentMenuItemMessage(this, menuType));

                return menuType switch
                {
                    MenuType.Training => NavigationService.NavigateChooseTrainingAsync(),
                    MenuType.Results => NavigationService.NavigateSessionHistoryAsync(),
                    MenuType.Settings => NavigationService.NavigateSettingsAsync(),
                    MenuType.Devices => NavigationService.NavigateDeviceManagementAsync(),
                    MenuType.Help => NavigationService.NavigateHelpAsync(),
                    MenuType.Developer => NavigationService.NavigateDeveloperAsync(),
                    _ => Task.CompletedTask
                };
            }
            finally
            {
                // This runs after the navigation task is created but before it completes, and also
                // when creating it throws, so the menu is asked to hide either way.
                Messenger.Publish(new HideMenuMessage(this));
            }
        }

        private Task OnNavigateUserDetailsAsync()
        {
            // The event is tracked and the menu is hidden before the dialog opens.
            AnalyticProvider.TrackEvent(AnalyticsTitle, InteractionType.Submit, "User Details Button", EventType.SetUp);

            Messenger.Publish(new HideMenuMessage(this));

            return dialogService.ShowUserDetailsAsync();
        }

        #endregion
        #region private methods

        private void OnClose()
        {
            Messenger.Publish(new HideMenuMessage(this));
        }

        private void OnSelectMenu(MenuItemViewModel item)
        {
            SelectedMenuItem = item;
        }

        #endregion
    }
}
