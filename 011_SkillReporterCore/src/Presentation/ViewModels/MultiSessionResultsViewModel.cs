/*
 * Lists score items for several training sessions passed in on navigation. From there the user can
 * open one session's details, delete the sessions that have results, go back to try again, or
 * close everything down to the root. Busy state combines the base flag with an optional queue of
 * pending background tasks; when that queue completes, IsBusy and IsDeleteAvailable are raised
 * again once. A messenger subscription removes an item when its session data is removed elsewhere
 * and goes back when the list empties; the subscription is released on going back.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MvvmCross.Commands;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using SkillReporter.Core.Infrastructure;
using SkillReporter.Core.Infrastructure.Extensions;
using SkillReporter.Core.Infrastructure.Helpers.BackgroundTasks;
using SkillReporter.Core.Infrastructure.Messages;
using SkillReporter.Core.Presentation.Localization;
using SkillReporter.Core.Presentation.Navigation.Parameters;
using SkillReporter.Core.Presentation.ViewModels.Base;
using SkillReporter.Core.Presentation.ViewModels.Shared;
using SkillReporter.Core.Services.Analytics;
using SkillReporter.Core.Services.Database;
using Zalrevel.Events.Models.Enums;
using SkillReporter.Core.Services.Dialogs;
using SkillReporter.Core.Services.Manikins;
using SkillReporter.Core.Services.Runtime;
using SkillReporter.Core.Services.Settings;

namespace SkillReporter.Core.Presentation.ViewModels
{
    public class MultiSessionResultsViewModel : BaseViewModel<SessionResultParameter>
    {
        private readonly IMvxMessenger mvxMessenger;
        private readonly IDatabaseService databaseService;
        private readonly IDialogService dialogService;
        private readonly IManikinsService manikinsService;
        private readonly ISettingService settingService;
        private readonly IRuntimeValuesService runtimeValuesService;

        /// <summary>
        /// Set in Prepare from the navigation parameter and may be null, which IsBusy treats as not
        /// busy.
        /// </summary>
        private TaskQueue pendingTasks;
        private MvxSubscriptionToken removeTraningSessionDataToken;

        public override string AnalyticsTitle { get; } = "Multi Session Results View";

        public override string Title
        {
            get => _title;
            set
            {
                if (_title == value)
                    return;

                _title = value;
                RaisePropertyChanged(() => Title);
            }
        }

        /// <summary>
        /// The base busy flag wins; otherwise the view is busy only while a queue exists and
        /// reports busy. This value is computed, so bindings learn that the queue finished only
        /// through OnPendingTasksCompleted.
        /// </summary>
        public override bool IsBusy =>
            base.IsBusy
                ? true
                : pendingTasks?.IsBusy ?? false;

        public bool IsBackToRootFuncAvailable => !settingService.IsLearnerUser;
        /// <summary>
        /// Counts as failed the items with neither results nor a disconnect, counts disconnected
        /// items separately, and needs at least one item left over and no busy work. For example, 4
        /// items with 1 failed and 2 disconnected leave 1, so deletion is offered unless busy.
        /// </summary>
        public bool IsDeleteAvailable
        {
            get
            {
                var failedCount = ItemSource.Count(i => !i.SessionResultData.HasResults() && !(i.SessionResultData?.HasDisconnectedPerSession ?? false));
                var disconnectedCount = ItemSource.Count(i => i.SessionResultData?.HasDisconnectedPerSession ?? false);
                
                return ItemSource.Count - failedCount - disconnectedCount > 0 && !IsBusy;
            }
        }
            

        public MvxAsyncCommand<SessionScoreItemViewModel> ShowResultDetailsCommand { get; }
        public MvxObservableCollection<SessionScoreItemViewModel> ItemSource { get; } = new MvxObservableCollection<SessionScoreItemViewModel>();
        public IMvxCommand TryAgainCommand { get; }
        public IMvxCommand RemoveResultsCommand { get; }
        public IMvxCommand ExitCommand { get; }

        private string _title = Resources.SessionResultView_Title;

        public MultiSessionResultsViewModel(IMvxMessenger mvxMessenger,
                                            IDatabaseService databaseService,
                                            IDialogService dialogService,
                                            IManikinsService manikinsService,
                                            ISettingService settingService,
                                            IRuntimeValuesService runtimeValuesService)
        {
            this.mvxMessenger = mvxMessenger;
            this.databaseService = databaseService;
            this.dialogService = dialogService;
            this.manikinsService = manikinsService;
            this.settingService = settingService;
            this.runtimeValuesService = runtimeValuesService;

            ShowResultDetailsCommand = new MvxAsyncCommand<SessionScoreItemViewModel>(OnShowResultDetailsAsync);
            TryAgainCommand = new MvxAsyncCommand(OnTryAgainAsync);
            RemoveResultsCommand = new MvxAsyncCommand(OnRemoveResultsAsync);
            ExitCommand = new MvxAsyncCommand(OnExitAsync);
        }

        public override void Prepare(SessionResultParameter parameter)
        {
            // Each item receives the total number of results along with its own result; parameter
            // and its Results must be non-null here.
            var data = parameter.Results.Select(i => new SessionScoreItemViewModel(NavigationService, manikinsService, i, parameter.Results.Count()));
            ItemSource.AddRange(data);

            pendingTasks = parameter.PendingTasks;
            // Only a queue that is still busy is hooked; an idle queue raises no notification, and
            // IsBusy simply reads its current state.
            if (pendingTasks != null && pendingTasks.IsBusy)
                pendingTasks.Completed += OnPendingTasksCompleted;
        }

        protected override void Subscribe()
        {
            // The token is kept so UnsubscribeMessages can release this subscription when the view
            // goes back.
            removeTraningSessionDataToken = mvxMessenger.Subscribe<RemoveTraningSessionDataMessage>(OnRemoveTraningSessionDataMessage);
            base.Subscribe();
        }

        protected override async Task OnGoBackAsync()
        {
            await Task.Delay(100);
            // Unsubscribing before the base navigation means removal messages arriving during the
            // back navigation are no longer handled.
            UnsubscribeMessages();
            await base.OnGoBackAsync();
        }

        private void UnsubscribeMessages()
        {
            // The null check makes repeated calls do nothing after the first, since the token is
            // cleared once disposed.
            if (removeTraningSessionDataToken != null)
            {
                mvxMessenger.Unsubscribe<RemoveTraningSessionDataMessage>(removeTraningSessionDataToken);
                removeTraningSessionDataToken.Dispose();
                removeTraningSessionDataToken = null;
            }
        }

        private void OnPendingTasksCompleted(object sender, System.EventArgs args)
        {
            RaisePropertyChanged(nameof(IsBusy));
            RaisePropertyChanged(nameof(IsDeleteAvailable));

            // The handler detaches itself, so the properties are raised again only once per hooked
            // queue.
            pendingTasks.Completed -= OnPendingTasksCompleted;
        }

        private async Task OnRemoveResultsAsync()
        {
            AnalyticProvider.TrackEvent(AnalyticsTitle, InteractionType.Touch, "Remove Button", EventType.Debug);

            var isAccepted = await dialogService.ShowRemovingAsync(Resources.DialogView_Delete_Session_Title, Resources.DialogView_Delete_Session_Message);
            if (isAccepted)
            {
                // Only items whose data has results are deleted; the view then goes back whatever
                // remains in the list.
                var resultIds = ItemSource.Where(i => i.SessionResultData.HasResults())
                                          .Select(i => i.SessionResultData.Id)
                                          .ToList();

                await databaseService.DeleteAsync(resultIds);
                await GoBack.ExecuteAsync();
            }
        }

        private Task OnExitAsync()
        {
            AnalyticProvider.TrackEvent(AnalyticsTitle, InteractionType.Touch, "Exit", EventType.Debug);
            // The finished flag is set before every view down to the root is closed.
            runtimeValuesService.IsSessionFinished = true;

            return NavigationService.CloseToRoot();
        }

        private async Task OnShowResultDetailsAsync(SessionScoreItemViewModel data)
        {
            AnalyticProvider.TrackEvent(AnalyticsTitle, InteractionType.Touch, "Session Details Button", EventType.Debug);

            var result = await NavigationService.NavigateSessionDetailsAsync(data.SessionResultData, Resources.SessionResultView_Title);
            // A null navigation result leaves the item untouched.
            if (result == null)
                return;

            // Only a non-blank updated title triggers a refresh of the session's Title binding.
            if (!string.IsNullOrWhiteSpace(result.UpdatedTitle))
                await data.RaisePropertyChanged(() => data.Title);
        }

        private void OnRemoveTraningSessionDataMessage(RemoveTraningSessionDataMessage message)
        {
            // Items are matched by result id; a message for a session not in this list is ignored.
            var item = ItemSource.FirstOrDefault(i => i.SessionResultData.Id == message.SessionResultId);
            if (item == null)
                return;

            ItemSource.Remove(item);
            RaisePropertyChanged(() => IsDeleteAvailable);

            // When the last item is removed the view goes back, and this handler does not await
            // that because it is synchronous.
            if (ItemSource.Count == 0)
                GoBack.ExecuteAsync().Forget();
        }

        private Task OnTryAgainAsync()
        {
            AnalyticProvider.TrackEvent(AnalyticsTitle, InteractionType.Touch, "Try again button", EventType.Debug);

            // Try again only navigates back; it neither deletes nor changes any results.
            return GoBack.ExecuteAsync();
        }
    }
}
