/*
 * Backs a screen that lists saved training session results and lets the user sort, multi-select,
 * delete, export, compare and open them. Sessions come from a runtime cache or the database. They
 * are wrapped as item view models and kept in two lists: allItems, the unsorted master list, and
 * ItemSource, the sorted list that is shown. Each sort refills ItemSource from allItems, so every
 * removal has to touch both lists. Item selection changes arrive as messenger messages and drive
 * the delete, compare and export availability flags. Initialize fills the export choices first and
 * then loads the sessions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MvvmCross.Commands;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using Xamarin.Essentials;
using DeviceInfo = Xamarin.Essentials.DeviceInfo;
using Xamarin.Forms.Internals;
using SkillReporter.Core.Infrastructure;
using SkillReporter.Core.Infrastructure.Extensions;
using SkillReporter.Core.Infrastructure.Helpers;
using SkillReporter.Core.Infrastructure.Messages;
using SkillReporter.Core.Models;
using SkillReporter.Core.Models.Enums;
using SkillReporter.Core.Models.Training;
using SkillReporter.Core.Presentation.Localization;
using SkillReporter.Core.Presentation.Navigation.Results;
using SkillReporter.Core.Presentation.ViewModels.Base;
using SkillReporter.Core.Presentation.ViewModels.SessionHistory.Items;
using SkillReporter.Core.Services.Analytics;
using SkillReporter.Core.Services.Database;
using SkillReporter.Core.Services.Dialogs;
using SkillReporter.Core.Services.EnvironmentConfiguration;
using SkillReporter.Core.Services.Files;
using SkillReporter.Core.Services.Parsing;
using SkillReporter.Core.Services.Runtime;
using SessionItemViewModel = SkillReporter.Core.Presentation.ViewModels.SessionHistory.Items.SessionItemViewModel;

namespace SkillReporter.Core.Presentation.ViewModels.SessionHistory
{
    public class SessionHistoryViewModel : BaseViewModel
    {
        private readonly IDatabaseService databaseService;
        private readonly IParsingService parsingService;
        private readonly IDialogService dialogService;
        private readonly ICrashAnalyticsService analyticsService;
        private readonly IFileService fileService;
        private readonly IRuntimeValuesService runtimeValuesService;
        private readonly IEnvironmentConfigurationService configurationService;

        /// <summary>
        /// Master list of every loaded session. Sorting always reads from here, so an item removed
        /// only from ItemSource would come back on the next sort.
        /// </summary>
        private readonly MvxObservableCollection<SessionItemViewModel> allItems = new MvxObservableCollection<SessionItemViewModel>();

        private string title = Resources.ResultsView_Title;
        private SortedBy sortedBy;
        private OrderBy orderBy;

        private SessionItemViewModel selectedItem;
        /// <summary>
        /// Kept so Unsubscribe can drop the selection-message subscription; null means no
        /// subscription is active.
        /// </summary>
        private MvxSubscriptionToken selectedResultItemToken;
        private MvxSubscriptionToken singInToken;
        private MvxObservableCollection<SessionItemViewModel> itemSource = new MvxObservableCollection<SessionItemViewModel>();
        private bool isAnySelected;
        private MvxObservableCollection<SpinnerModel> exportTypesItemSource = new MvxObservableCollection<SpinnerModel>();
        private SpinnerModel selectedExportType;

        public SessionHistoryViewModel(IDatabaseService databaseService,
                                       IParsingService parsingService,
                                       IDialogService dialogService,
                                       ICrashAnalyticsService analyticsService,
                                       IFileService fileService,
                                       IRuntimeValuesService runtimeValuesService,
                                       IEnvironmentConfigurationService configurationService)
        {
            this.databaseService = databaseService;
            this.parsingService = parsingService;
            this.dialogService = dialogService;
            this.analyticsService = analyticsService;
            this.fileService = fileService;
            this.runtimeValuesService = runtimeValuesService;
            this.configurationService = configurationService;

            ShowResultDetailsCommand = new MvxAsyncCommand<SessionItemViewModel>(OnShowResultDetailsAsync);
            // Delete can only run while at least one shown item is selected.
            DeleteResultsCommand = new MvxAsyncCommand(OnDeleteResultsAsync, () => IsDeleteAvailable);
            SetSortCommand = new MvxCommand<SortedBy>(OnSetSort);
            ShowCompareCommand = new MvxAsyncCommand(OnShowCompareCommand);
            ToggleSelectionItemsCommand = new MvxCommand(OnToggleSelectionItems);
        }

        public override string AnalyticsTitle => "Session History View";

        public override string Title
        {
            get => title;
            set
            {
                if (string.Equals(title, value))
                    return;

                title = value;
                RaisePropertyChanged(() => Title);
            }
        }

        /// <summary>
        /// False both for a null list and for an empty one.
        /// </summary>
        public bool HasResults => ItemSource?.Any() == true;

        public SortedBy SortedBy
        {
            get => sortedBy;
            set
            {
                // SetProperty returns false when the value is unchanged, so picking the current
                // sort key again flips the direction. For example, sorted by Date descending,
                // tapping Date gives ascending; tapping Name instead keeps the current direction.
                if (!SetProperty(ref sortedBy, value))
                    OrderBy = OrderBy == OrderBy.Ascending ? OrderBy.Descending : OrderBy.Ascending;
            }
        }

        public OrderBy OrderBy
        {
            get => orderBy;
            set
            {
                if (orderBy == value)
                    return;

                SetProperty(ref orderBy, value);
            }
        }

        public bool IsProUser => SettingService.IsProUser;

        /// <summary>
        /// Export is allowed either for a pro user or when the configured subscription is a pro
        /// version.
        /// </summary>
        public bool IsAllowExport => IsProUser || configurationService.Configuration.SubscriptionVersion.IsProVersion();

        public bool IsAllowCompare => IsProUser || configurationService.Configuration.SubscriptionVersion.IsProVersion();

        public bool IsDeleteAvailable => HasResults && IsAnySelected;

        /// <summary>
        /// Compare needs exactly two selected items; one or three disables it.
        /// </summary>
        public bool IsCompareAvailable => HasResults && SelectedItemsCount == 2;

        public SessionItemViewModel SelectedItem
        {
            get => selectedItem;
            set
            {
                if (Equals(selectedItem, value))
                    return;

                SetProperty(ref selectedItem, value);
            }
        }

        public bool IsAnySelected
        {
            get => isAnySelected;
            set
            {
                if (isAnySelected == value)
                    return;

                SetProperty(ref isAnySelected, value);
                RaisePropertyChanged(() => IsDeleteAvailable);
            }
        }

        /// <summary>
        /// Counted over ItemSource on every read and never stored, so change notifications for it
        /// are raised by hand.
        /// </summary>
        public int SelectedItemsCount => ItemSource.Count(i => i.IsSelected);

        public SpinnerModel SelectedExportType
        {
            get => selectedExportType;
            set
            {
                if (Equals(selectedExportType, value))
                    return;

                SetProperty(ref selectedExportType, value);

                // A null value comes from ExportTableAsync clearing the choice after an export,
                // and it must not start another export.
                if (value == null)
                    return;

                // Runs without being awaited. ExportTableAsync handles its own errors and busy
                // state.
                ExportTableAsync((FileType)value.EnumValue).Forget();
            }
        }

        public MvxObservableCollection<SessionItemViewModel> ItemSource
        {
            get => itemSource;
            set
            {
                if (Equals(itemSource, value))
                    return;

                // The properties below all derive from the collection, so each is announced again
                // when the instance is replaced.
                itemSource = value;
                RaisePropertyChanged(() => HasResults);
                RaisePropertyChanged(() => IsDeleteAvailable);
                RaisePropertyChanged(() => IsCompareAvailable);
                RaisePropertyChanged(() => SelectedItemsCount);
                RaisePropertyChanged(() => ItemSource);
            }
        }

        public MvxObservableCollection<SpinnerModel> ExportTypesItemSource
        {
            get => exportTypesItemSource;
            set
            {
                if (Equals(exportTypesItemSource, value))
                    return;

                exportTypesItemSource = value;
                RaisePropertyChanged(() => ExportTypesItemSource);
            }
        }

        public MvxAsyncCommand<SessionItemViewModel> ShowResultDetailsCommand { get; }

        public MvxAsyncCommand DeleteResultsCommand { get; }

        public MvxAsyncCommand ShowCompareCommand { get; }

        public MvxCommand<SortedBy> SetSortCommand { get; }

        public MvxCommand ToggleSelectionItemsCommand { get; }

        public override Task Initialize()
        {
            // Only CSV and XLSX are offered, each shown with its localized name and carrying the
            // enum value that the SelectedExportType setter casts back to FileType.
            var exportTypes = EnumHelper.GetValues<FileType>()
                                        .Where(i => i == FileType.Csv || i == FileType.Xlsx)
                                        .Select(i => new SpinnerModel(i.ToResources(), i));

            ExportTypesItemSource.AddRange(exportTypes);

            return LoadItemSource();
        }

        protected override void Subscribe()
        {
            // Items publish this message when their selection changes, which keeps IsAnySelected
            // and the menu flags current.
            selectedResultItemToken = Messenger.Subscribe<SelectedResultItemMessage>(OnSelectedResultItemMessage);
            base.Subscribe();
        }

        protected override void Unsubscribe()
        {
            if (selectedResultItemToken != null)
            {
                Messenger.Unsubscribe<SelectedResultItemMessage>(selectedResultItemToken);
                selectedResultItemToken.Dispose();
                selectedResultItemToken = null;
            }

            if (singInToken != null)
            {
                singInToken.Dispose();
                singInToken = null;
            }

            base.Unsubscribe();
        }

        /// <summary>
        /// The SortedBy setter runs first because it may flip OrderBy. The switch then reads the
        /// final key and direction, ordering allItems by that key. For example, Score with
        /// Ascending lists the lowest CurrentScore first.
        /// </summary>
        private void OnSetSort(SortedBy sortedBy)
        {
            SortedBy = sortedBy;

            IEnumerable<SessionItemViewModel> items = null;

            switch (SortedBy)
            {
                case SortedBy.Date:
                    items = OrderBy == OrderBy.Ascending
                                ? allItems.OrderBy(x => x.SessionResultData.CreatedAt)
                                : allItems.OrderByDescending(x => x.SessionResultData.CreatedAt);
                    break;

                case SortedBy.Name:
                    items = OrderBy == OrderBy.Ascending
                                ? allItems.OrderBy(x => x.SessionResultData.Title)
                                : allItems.OrderByDescending(x => x.SessionResultData.Title);
                    break;

                case SortedBy.Duration:
                    items = OrderBy == OrderBy.Ascending
                                ? allItems.OrderBy(x => x.SessionResultData.Duration)
                                : allItems.OrderByDescending(x => x.SessionResultData.Duration);
                    break;

                case SortedBy.Score:
                    items = OrderBy == OrderBy.Ascending
                                ? allItems.OrderBy(x => x.SessionResultData.CurrentScore)
                                : allItems.OrderByDescending(x => x.SessionResultData.CurrentScore);
                    break;

                case SortedBy.Protocol:
                    items = OrderBy == OrderBy.Ascending
                                ? allItems.OrderBy(x => x.SessionResultData.Protocol)
                                : allItems.OrderByDescending(x => x.SessionResultData.Protocol);
                    break;

                case SortedBy.ManikinType:
                    items = OrderBy == OrderBy.Ascending
                                ? allItems.OrderBy(x => x.SessionResultData.DeviceInfo.ManikinType)
                                : allItems.OrderByDescending(x => x.SessionResultData.DeviceInfo.ManikinType);
                    break;
            }

            // Refills the existing ItemSource instance rather than assigning a new one, so the
            // ItemSource setter's notifications are not raised here.
            ItemSource.SwitchTo(items);

            AnalyticProvider.TrackEvent(AnalyticsTitle, Zalrevel.Events.Models.Enums.InteractionType.Clicked, "Sort Button");
        }

        private void OnSelectedResultItemMessage(SelectedResultItemMessage obj)
        {
            // Recomputed from every shown item rather than from the message, so it stays correct
            // whichever item changed.
            IsAnySelected = ItemSource.Where(i => i.IsSelected)?.Any() == true;

            UpdateMenuProperties();
        }

        private async Task OnDeleteResultsAsync()
        {
            // Nothing happens unless the user confirms the removal dialog.
            var isSuccessful = await dialogService.ShowRemovingAsync(Resources.DialogView_Delete_Session_Title,
                                                                     Resources.DialogView_Delete_Session_Message);

            if (!isSuccessful)
                return;

            AnalyticProvider.TrackEvent(AnalyticsTitle, Zalrevel.Events.Models.Enums.InteractionType.Clicked, "Remove Result Clicked");

            try
            {
                IsBusy = true;

                // Materialized first so the same snapshot is used for the database call and for
                // removing items from both collections.
                var items = ItemSource.Where(i => i.IsSelected).ToList();

                var ids = items.Select(i => i.SessionResultData.Id);
                // If this throws, neither collection is touched, the error is tracked, and IsBusy
                // is still cleared in finally.
                await databaseService.DeleteAsync(ids);

                allItems.RemoveItems(items);
                ItemSource.RemoveItems(items);
                IsAnySelected = false;

                await RaisePropertyChanged(() => HasResults);
                await RaisePropertyChanged(() => IsAnySelected);
                await RaisePropertyChanged(() => IsDeleteAvailable);
                await RaisePropertyChanged(() => IsCompareAvailable);

            }
            catch (Exception exception)
            {
                analyticsService.TrackError(exception);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Exports the selected results when any are selected, otherwise every shown result, in the
        /// current display order. A null type returns at once.
        /// </summary>
        private async Task ExportTableAsync(FileType? exportType)
        {
            if (exportType == null)
                return;

            AnalyticProvider.TrackEvent("ResultsView", Zalrevel.Events.Models.Enums.InteractionType.Clicked, $"{exportType} Export Type Clicked");

            try
            {
                IsBusy = true;

                var items = IsAnySelected ? ItemSource.Where(i => i.IsSelected).Select(i => i.SessionResultData).ToArray()
                    : ItemSource.Select(i => i.SessionResultData).ToArray();

                var filePath = string.Empty;

                switch (exportType)
                {
                    case FileType.Xlsx:
                        filePath = await parsingService.ToXlsxAsync(items);
                        break;

                    case FileType.Csv:
                        filePath = await parsingService.ToCsvAsync(items);
                        break;
                }

                // An empty or whitespace path from the parsing service means no file to report, so
                // no prompt is shown.
                if (!string.IsNullOrWhiteSpace(filePath))
                {
                    var result = await dialogService.ShowPromptAsync(Resources.DialogView_Successfully_Exported_Title, Resources.DialogView_Successfully_Exported_Message, Resources.Okay, Resources.Locate_File);

                    // A Negative answer to the prompt leads to the exported file being opened.
                    if (result == ResultAlertType.Negative)
                    {
                        if (DeviceInfo.Platform == DevicePlatform.iOS)
                            await Task.Delay(500);

                        await fileService.OpenFileAsync(filePath);
                    }
                }
            }
            catch (Exception exception)
            {
                analyticsService.TrackError(exception);
            }
            finally
            {
                // Clearing the choice lets the user pick the same format again, and the setter's
                // null check keeps this from starting a new export.
                SelectedExportType = null;
                IsBusy = false;
            }
        }

        /// <summary>
        /// Opens the details page and applies its outcome to the list afterwards. SelectedItem is
        /// cleared whatever the result is, and a null result leaves the list unchanged.
        /// </summary>
        private async Task OnShowResultDetailsAsync(SessionItemViewModel item)
        {
            var result = await NavigationService.NavigateSessionDetailsAsync(item?.SessionResultData, Resources.ResultsView_Title);

            SelectedItem = null;

            if (result == null)
                return;

            AnalyticProvider.TrackEvent(AnalyticsTitle, Zalrevel.Events.Models.Enums.InteractionType.Clicked, "Show Result Details Clicked");

            if (result.IsRemoved)
            {
                // Matched by Id because the details page reports on the session data, not on the
                // row object.
                var removedItem = ItemSource.FirstOrDefault(i => i.SessionResultData.Id == item.SessionResultData.Id);
                if (removedItem == null)
                    return;

                var removedIndex = ItemSource.IndexOf(removedItem);
                // Removed from both lists so a later sort does not bring the deleted session back.
                ItemSource.RemoveAt(removedIndex);
                allItems.Remove(removedItem);
            }

            if (!result.IsRemoved && !string.IsNullOrWhiteSpace(result.UpdatedTitle))
                ItemSource.FirstOrDefault(i => i.SessionResultData.Id == item.SessionResultData.Id).UpdateTitle(result.UpdatedTitle);

            await RaisePropertyChanged(() => HasResults);
        }

        private Task OnShowCompareCommand()
        {
            AnalyticProvider.TrackEvent(AnalyticsTitle, Zalrevel.Events.Models.Enums.InteractionType.Clicked, "Compare Result Clicked");

            // Without exactly two selected items, an explanatory dialog is shown instead of
            // navigating.
            if (!IsCompareAvailable)
                return dialogService.ShowComfirmAsync(Resources.ResultsView_Comparing_Results, Resources.ResultsView_Comparing_Results_Message, Resources.Okay, AlertObjectViewType.Compare, Resources.ResultsView_Compare);

            // The first two selected items in display order. IsCompareAvailable has ensured there
            // are exactly two, so both indexes exist.
            var items = ItemSource.Where(i => i.IsSelected).Take(2).ToArray();
            var leftResult = items[0]?.SessionResultData;
            var secondResult = items[1]?.SessionResultData;

            return NavigationService.NavigateCompareAsync(leftResult, secondResult);
        }

        /// <summary>
        /// Turns selection on for all items when none are selected, otherwise clears it for all.
        /// For example, with 1 of 5 selected, IsAnySelected is true, becomes false, and all five
        /// are deselected.
        /// </summary>
        private void OnToggleSelectionItems()
        {
            AnalyticProvider.TrackEvent(AnalyticsTitle, Zalrevel.Events.Models.Enums.InteractionType.Clicked, "Selection Button");

            try
            {
                // Dropped for the bulk change, so selection messages published while each item
                // changes are not handled one by one.
                Unsubscribe();

                IsAnySelected = !IsAnySelected;

                ItemSource.ForEach(i => i.IsSelected = IsAnySelected);
            }
            finally
            {
                // Runs in finally, so the menu flags are refreshed and the subscription is
                // restored even if setting an item throws.
                UpdateMenuProperties();
                Subscribe();
            }
        }

        /// <summary>
        /// Waits for any database load in progress, then fills allItems and applies the starting
        /// sort. Errors are tracked and leave the list as it is.
        /// </summary>
        private async Task LoadItemSource()
        {
            try
            {
                IsBusy = true;

                // Polls every 100 ms until the database service reports it has finished loading
                // sessions.
                while (databaseService.IsSessionLoading)
                    await Task.Delay(100);

                // The runtime cache is reused when it holds sessions. A null or empty cache is
                // loaded from the database and stored back for later use.
                if (runtimeValuesService.SessionsHistory?.Any() != true)
                {
                    runtimeValuesService.SessionsHistory = await databaseService.LoadAllSessionsAsync();
                }

                // Each item receives the messenger so it can publish its own selection messages.
                var items = runtimeValuesService.SessionsHistory.Select(i => new SessionItemViewModel(Messenger, i));
                allItems.AddRange(items);

                // Sets the order before executing the Date sort, because OnSetSort reads OrderBy
                // to choose the direction.
                OrderBy = OrderBy.Descending;
                SetSortCommand.Execute(SortedBy.Date);
                await RaisePropertyChanged(() => HasResults);
            }
            catch (Exception exception)
            {
                analyticsService.TrackError(exception);
            }
            finally
            {
                IsBusy = false;
            }
        }
        /// <summary>
        /// These flags have no setters of their own, so bound menu controls only see changes when
        /// they are announced here.
        /// </summary>
        private void UpdateMenuProperties()
        {
            RaisePropertyChanged(() => IsDeleteAvailable);
            RaisePropertyChanged(() => IsCompareAvailable);
            RaisePropertyChanged(() => IsAllowExport);
            RaisePropertyChanged(() => IsAllowCompare);
        }
    }
}
