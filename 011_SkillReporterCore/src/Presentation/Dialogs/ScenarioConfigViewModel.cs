/*
 * View model for a dialog that picks an AED scenario and a CPR pause length. Prepare stores
 * whether all devices are targeted and the device list, and Initialize fills the spinner with one
 * entry per AedScenarioType value. Choosing a pause duration sends it at once, either as one
 * broadcast or to each listed device in turn. Selecting a scenario then completes the close task
 * with the scenario and the last chosen duration, which is null if none was chosen, and navigates
 * back. Cancelling completes the task with null.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Zalrevel.Events.Models.Enums;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using SkillReporter.Core.Infrastructure;
using SkillReporter.Core.Infrastructure.Extensions;
using SkillReporter.Core.Infrastructure.Helpers;
using SkillReporter.Core.Models;
using SkillReporter.Core.Models.Devices.Aed;
using SkillReporter.Core.Models.Enums;
using SkillReporter.Core.Presentation.Localization;
using SkillReporter.Core.Presentation.Navigation.Parameters;
using SkillReporter.Core.Presentation.Navigation.Results;
using SkillReporter.Core.Presentation.ViewModels.Base;
using SkillReporter.Core.Services.Analytics;
using SkillReporter.Core.Services.Manikins.Aed;

namespace SkillReporter.Core.Presentation.Dialogs {
    public class ScenarioConfigViewModel : BaseDialogViewModel<ScenarioConfigParameter, ScenarioConfigResult> {
        #region Properties

        public override string AnalyticsTitle => "Scenario Config View";
        /// <summary>
        /// Completes the dialog with the current Scenario, which must already be set because the
        /// handler dereferences it.
        /// </summary>
        public MvxAsyncCommand SelectScenarioCommand { get; }
        /// <summary>
        /// The bool argument picks the pause length; see OnSetPauseDurationAsync.
        /// </summary>
        public MvxAsyncCommand<bool> SetPauseDurationCommand { get; }
        public MvxObservableCollection<SpinnerModel> SenariosItemSource { get; } = new MvxObservableCollection<SpinnerModel>();

        SpinnerModel scenario;
        public SpinnerModel Scenario
        {
            get { return scenario; }
            set {
                if (Equals(scenario, value))
                    return;

                SetProperty(ref scenario, value);
            }
        }

        /// <summary>
        /// Stays null until SetPauseDurationCommand runs, and is returned as null in that case.
        /// </summary>
        CPRCycleDuration? cycleDuration;
        public CPRCycleDuration? CycleDuration
        {
            get { return cycleDuration; }
            set {
                if (Equals(cycleDuration, value))
                    return;

                SetProperty(ref cycleDuration, value);
            }
        }
        #endregion

        #region Fields

        /// <summary>
        /// isAllDevices and aedDevices are filled by Prepare and read only when a pause duration is
        /// set.
        /// </summary>
        bool isAllDevices;
        IAedBroadcasteService aedBroadcasteService;
        IEnumerable<AedDevice> aedDevices;
        #endregion

        #region Constructors

        public ScenarioConfigViewModel(IAedBroadcasteService aedBroadcasteService) {
            this.aedBroadcasteService = aedBroadcasteService;

            SelectScenarioCommand = new MvxAsyncCommand(OnSelectScenarioAsync);
            SetPauseDurationCommand = new MvxAsyncCommand<bool>(OnSetPauseDurationAsync);
        }

        #endregion

        #region Methods

        public override void Prepare(ScenarioConfigParameter parameter) {
            isAllDevices = parameter.IsAllDevices;
            aedDevices = parameter.AedDevices;
        }

        public override Task Initialize() {
            InitializeItemSources();

            return base.Initialize();
        }

        void InitializeItemSources() {
            // Each spinner label is only the last character of the enum value's name, and the enum
            // value itself is kept for the result.
            SenariosItemSource.AddRange(EnumHelper.GetValues<AedScenarioType>().Select(e => new SpinnerModel(e.ToString().Last().ToString(), e)));
        }

        protected override void OnNegativeTap() {
            base.OnNegativeTap();

            // A null result tells the caller that no scenario was chosen.
            CloseCompletionSource.TrySetResult(null);
            GoBack.ExecuteAsync().Forget();
        }
        async Task OnSelectScenarioAsync() {
            try {

                AnalyticProvider.TrackEvent(AnalyticsTitle, InteractionType.Touch, "Select scenario", Zalrevel.Events.Models.Enums.EventType.Command, ((AedScenarioType)Scenario.EnumValue).ToString());

                // Unlike the Try form used on cancel, SetResult throws if the task was already
                // completed, and that exception reaches the catch below.
                CloseCompletionSource.SetResult(new ScenarioConfigResult((AedScenarioType)Scenario.EnumValue, CycleDuration));
                await GoBack.ExecuteAsync();
            } catch (System.Exception e) { AsyncErrorHandler.HandleException(e); throw; }
        }
        async Task OnSetPauseDurationAsync(bool isNorwegian) {
            try {
                IsBusy = true;

                // true (the view's "On" half, 3 min) selects Norwegian and false (2 min) selects
                // International; the value is kept so OnSelectScenarioAsync returns it with the scenario.
                CycleDuration = isNorwegian ? CPRCycleDuration.Norwegian : CPRCycleDuration.International;
                AnalyticProvider.TrackEvent(AnalyticsTitle, InteractionType.Touch, "Celect Pause", Zalrevel.Events.Models.Enums.EventType.Command, CycleDuration.ToString());

                // All-devices mode makes a single broadcast call without a device and returns.
                // Otherwise each device from Prepare is updated one after another, each call
                // awaited before the next.
                if (isAllDevices) {
                    // CycleDuration was assigned just above, so .Value holds a value here.
                    await aedBroadcasteService.SetPauseDurationAsync(CycleDuration.Value);
                    return;
                }

                foreach (var aedDevice in aedDevices) {
                    await aedBroadcasteService.SetPauseDurationAsync(aedDevice, CycleDuration.Value);
                }
            } catch (System.Exception e) { AsyncErrorHandler.HandleException(e); throw; } finally {
                // Cleared on every path, including exceptions from the service calls.
                IsBusy = false;
            }
        }

        #endregion
    }
}
