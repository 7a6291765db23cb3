/*
 * Presents one session's score as an item in a multi-session result list. The constructor derives
 * State from the session data, and subscribes to the session's ResultUpdated event only while the
 * result is not yet updated and its manikin is connected. It unsubscribes once IsUpdatedResult
 * turns true. The details command opens the session details screen and refreshes Title if that
 * screen reports a changed title.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using SkillReporter.Core.Infrastructure.Extensions;
using SkillReporter.Core.Models;
using SkillReporter.Core.Models.Devices.Manikins;
using SkillReporter.Core.Models.Enums;
using SkillReporter.Core.Models.Training;
using SkillReporter.Core.Presentation.Localization;
using SkillReporter.Core.Presentation.Navigation;
using SkillReporter.Core.Presentation.Navigation.Results;
using SkillReporter.Core.Presentation.ViewModels.Base.Items;
using SkillReporter.Core.Services.Manikins;
using ResourceTranslations = SkillReporter.Core.Presentation.Localization.Resources;
using Xamarin.Essentials;
using DeviceInfo = Xamarin.Essentials.DeviceInfo;

namespace SkillReporter.Core.Presentation.ViewModels.Shared
{
    public class SessionScoreItemViewModel : BaseItemViewModel
    {
        private readonly INavigationService navigationService;
        private readonly IManikinsService manikinsService;
        
        private MultiSessionResultState state;

        public TraningSessionDataModel SessionResultData { get; }

        public MultiSessionResultState State
        {
            get => state;
            set
            {
                if (state == value) return;

                state = value;
                RaisePropertyChanged(() => State);
            }
        }

        public string Title => SessionResultData?.Title;

        /// <summary>
        /// Falls back to 0 when there is no session data.
        /// </summary>
        public float Score => SessionResultData?.CurrentScore ?? 0f;

        public bool IsManikinConnected
        {
            // This asks manikinsService on every read, so the value can change between reads. It
            // is false when the device info or manikin is missing, or when the service returns
            // null.
            get => SessionResultData?.DeviceInfo != null && SessionResultData?.Manikin != null
                                                         && (manikinsService.GetConnectedManikins(SessionResultData.DeviceInfo.DeviceType)?.Contains(SessionResultData.Manikin) ?? false);
        }

        /// <summary>
        /// Returns the first tip, or null when Tips is null or empty.
        /// </summary>
        public ImprovementTip ImprovementTip => SessionResultData?
            .Tips?.ElementAtOrDefault(0);

        public int CountConnectedItems { get; }

        /// <summary>
        /// Only phones with more than two connected items use the small layout: three items on a
        /// phone gives true, two gives false, and a tablet always gives false.
        /// </summary>
        public bool IsSmallResultAvailable => DeviceInfo.Idiom == DeviceIdiom.Phone && CountConnectedItems > 2;

        public MvxCommand ShowResultDetailsCommand { get; }

        public bool IsUpdatedResult => SessionResultData?.IsUpdatedResult ?? false;

        public SessionScoreItemViewModel(INavigationService navigationService,
                                         IManikinsService manikinsService,
                                         TraningSessionDataModel sessionResultData,
                                         int countConnectedItems)
        {
            this.navigationService = navigationService;
            this.manikinsService = manikinsService;
            SessionResultData = sessionResultData;
            CountConnectedItems = countConnectedItems;
            ShowResultDetailsCommand = new MvxCommand(OnShowResultDetails);

            // The disconnect check comes before HasResults, so a session that has results but was
            // disconnected shows NotConnected rather than Result.
            if (SessionResultData == null)
                State = MultiSessionResultState.NoResult;
            else if (SessionResultData.HasDisconnectedPerSession)
                State = MultiSessionResultState.NotConnected;
            else
                State = SessionResultData.HasResults() ? MultiSessionResultState.Result
                                                       : MultiSessionResultState.NoResult;

            // While subscribed, the session data keeps this view model reachable through the
            // handler. The handler removes itself once the result is updated.
            if (!IsUpdatedResult && IsManikinConnected)
                sessionResultData.ResultUpdated += OnResultUpdated;
        }

        private void OnResultUpdated(object sender, EventArgs args)
        {
            // The notification is raised on every event, but the handler is removed only once the
            // flag is actually set, so earlier events keep it attached.
            RaisePropertyChanged(nameof(IsUpdatedResult));

            if (IsUpdatedResult)
                SessionResultData.ResultUpdated -= OnResultUpdated;
        }

        private void OnShowResultDetails() => NavigateResultDetails().Forget();

        private async Task NavigateResultDetails()
        {
            var result = await navigationService.NavigateSessionDetailsAsync(SessionResultData, ResourceTranslations.SessionResultView_Title, true);

            // A null result leaves the item unchanged.
            if (result == null)
                return;

            // Title reads straight from SessionResultData, so raising the notification makes
            // bindings re-read it. UpdatedTitle itself is not stored here.
            if (!string.IsNullOrWhiteSpace(result.UpdatedTitle))
                await RaisePropertyChanged(() => Title);
        }
    }
}
