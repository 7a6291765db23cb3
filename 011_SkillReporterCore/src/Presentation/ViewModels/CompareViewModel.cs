/*
 * Shows two CPR training sessions side by side and works out each side's labels, limits, scores
 * and feature flags from its session model. Prepare takes both sessions from the navigation
 * parameter, and each private session setter raises change notifications for the computed
 * properties that depend on it. Initialize then locks landscape on phones and fills two
 * improvement tips per session, asking the sessions service only when a session has no tips yet.
 * Going back unlocks orientation before navigating, and the single command logs an analytics press
 * and shows a toast.
 */
using System.Linq;
using System.Threading.Tasks;
using Zalrevel.Ble.ServiceDefinitions.Session;
using MvvmCross.Commands;
using SkillReporter.Core.Services.Analytics;
using SkillReporter.Core.Models;
using SkillReporter.Core.Models.Enums;
using SkillReporter.Core.Models.Training;
using SkillReporter.Core.Presentation.ViewModels.Base;
using SkillReporter.Core.Presentation.Localization;
using SkillReporter.Core.Infrastructure;
using SkillReporter.Core.Models.Devices;
using SkillReporter.Core.Presentation.Navigation.Parameters;
using SkillReporter.Core.Services.ApplicationServices.PhoneAction;
using SkillReporter.Core.Services.Dialogs;
using SkillReporter.Core.Services.Sessions;
using Newtonsoft.Json;
using Xamarin.Essentials;
using DeviceInfo = Xamarin.Essentials.DeviceInfo;

namespace SkillReporter.Core.Presentation.ViewModels
{
    /// <summary>
    /// Typed on CompareParameter, whose FirstSession and SecondSession are the only inputs Prepare
    /// reads.
    /// </summary>
    public class CompareViewModel : BaseViewModel<CompareParameter>
    {
        /// <summary>
        /// The sessions service is used only to compute improvement tips for a session whose Tips
        /// list is null.
        /// </summary>
        private readonly ISessionsService sessionsService;
        private readonly IDialogService dialogService;
        /// <summary>
        /// Locks landscape in Initialize on phones and unlocks it in OnGoBackAsync.
        /// </summary>
        private readonly IPhoneActionService phoneActionService;

        #region Fields

        /// <summary>
        /// Starts from the localized compare title, so the view has a heading before anything
        /// assigns Title.
        /// </summary>
        private string _title = Resources.CompareView_Title;

        /// <summary>
        /// Each session has a backing field plus two tip fields, which InitializeImprovementTips
        /// fills from that session's Tips list.
        /// </summary>
        private TraningSessionDataModel _firstSession;
        private ImprovementTip _firstSessionFirsTip;
        private ImprovementTip _firstSessionSecondTip;

        private TraningSessionDataModel _secondSession;
        private ImprovementTip _secondSessionFirsTip;
        private ImprovementTip _secondSessionSecondTip;

        #endregion

        #region Properties
       
        public override string Title
        {
            get => _title;
            set
            {
                // Ordinal comparison means a value equal to the current title raises no
                // notification.
                if (string.Equals(_title, value, System.StringComparison.Ordinal))
                {
                    return;
                }

                _title = value;
                RaisePropertyChanged(() => Title);
            }
        }

        /// <summary>
        /// Fixed screen name passed to the analytics event in OnShowNotAvailableDialogAsync.
        /// </summary>
        public override string AnalyticsTitle => "Compare View";

        /// <summary>
        /// Only Prepare assigns this private setter, and almost every First* property reads it
        /// directly, so it must be set before bindings read them.
        /// </summary>
        public TraningSessionDataModel FirstSession
        {
            get => _firstSession;
            private set
            {
                // Assigning the same session again returns here and raises no notifications.
                if (Equals(_firstSession, value))
                {
                    return;
                }

                _firstSession = value;

                // The computed First* properties have no backing fields, so bindings refresh only
                // for names raised here; a new dependent property must be added to this list or
                // its binding stays stale.
                RaisePropertyChanged(() => FirstSessionTitle);
                RaisePropertyChanged(() => FirstSessionProtocol);
                RaisePropertyChanged(() => IsFirstSessionHPCPRProtocol);
                RaisePropertyChanged(() => FirstSessionUpperLimit);
                RaisePropertyChanged(() => FirstSessionLowerLimit);
                RaisePropertyChanged(() => FirstSessionSummaryStatisticCompression);
                RaisePropertyChanged(() => FirstSessionChestCompressionFractionScore);
                RaisePropertyChanged(() => FirstSessionAverageCycle);
                RaisePropertyChanged(() => FirstSessionMeanDepthBarAvailable);
                RaisePropertyChanged(() => FirstSessionSummaryStatisticVentilation);
                RaisePropertyChanged(() => FirstSessionSummaryStatisticChestCompressionFraction);
                RaisePropertyChanged(() => HasFirstSessionIsAverageVolumeEnabled);
                RaisePropertyChanged(() => IsFirstSessionHandPositionEnabled);
                RaisePropertyChanged(() => IsFirstSessionVentilationAvailable);
                RaisePropertyChanged(() => IsFirstSessionCompressionsAvailable);
                RaisePropertyChanged(() => IsFirstSessionChestCompressionFractionAvailable);
                RaisePropertyChanged(() => IsFirstSessionVentilationRateAvailable);
                RaisePropertyChanged(() => FirstSessionCompressionScore);
                RaisePropertyChanged(() => FirstSessionVentilationScore);
                RaisePropertyChanged(() => FirstSessionCCFScore);
                RaisePropertyChanged(() => FirstSessionManikinType);
                RaisePropertyChanged(() => FirstSessionTotalNumberOfCompressions);
                RaisePropertyChanged(() => FirstSessionTotalNumberOfVentilations);
                RaisePropertyChanged(() => SecondSessionUpperLimit);
                RaisePropertyChanged(() => SecondSessionLowerLimit);
                RaisePropertyChanged(() => FirstSession);
            }
        }

        /// <summary>
        /// The null-conditional makes this the results resource text plus " - " with an empty title
        /// when no session is set, where most other First* getters would throw.
        /// </summary>
        public string FirstSessionTitle => $"{Resources.ResultDetailsView_Session_Results} - {FirstSession?.Title}";

        /// <summary>
        /// No null guard, so this needs FirstSession to have been set by Prepare.
        /// </summary>
        public ResuscitationProtocolType FirstSessionProtocol => FirstSession.Protocol;

        /// <summary>
        /// Non-Resusci firmware shows the qualitative High label; Resusci shows the numeric upper
        /// ventilation limit, e.g. 600 becomes "600" then a space and the Ml resource text.
        /// </summary>
        public string FirstSessionUpperLimit => FirstSession.DeviceInfo.DeviceFirmwareType != DeviceFirmwareType.Resusci
            ? Resources.High
            : $"{ FirstSession.Limits.VentilationLimits.UpperLimit} { Resources.Ml}";
        /// <summary>
        /// Same rule as the upper limit: Good label unless firmware is Resusci, which formats the
        /// lower ventilation limit with the Ml unit.
        /// </summary>
        public string FirstSessionLowerLimit => FirstSession.DeviceInfo.DeviceFirmwareType != DeviceFirmwareType.Resusci
            ? Resources.Good
            : $"{FirstSession.Limits.VentilationLimits.LowerLimit} {Resources.Ml}";

        /// <summary>
        /// Null when the session has no SessionStatistic.
        /// </summary>
        public SummaryStatisticCompressionModel FirstSessionSummaryStatisticCompression =>
            FirstSession.SessionStatistic?.SummaryStatisticCompression;

        public SummaryStatisticVentilationModel FirstSessionSummaryStatisticVentilation =>
            FirstSession.SessionStatistic?.SummaryStatisticVentilation;

        public SummaryStatisticChestCompressionFractionModel FirstSessionSummaryStatisticChestCompressionFraction => 
            FirstSession.SessionStatistic?.SummaryStatisticChestCompressionFraction;

        /// <summary>
        /// Average volume needs hand position to be enabled and firmware other than Little.
        /// </summary>
        public bool HasFirstSessionIsAverageVolumeEnabled =>
            IsFirstSessionHandPositionEnabled && FirstSession.DeviceInfo.DeviceFirmwareType != DeviceFirmwareType.Little;

        /// <summary>
        /// Hand position counts as enabled only when the manikin supports it and its feedback was
        /// switched on for this session.
        /// </summary>
        public bool IsFirstSessionHandPositionEnabled => 
            FirstSession.IsHandPositionAvailable && FirstSession.HasHandPositionFeedbackTurnOn;

        /// <summary>
        /// Ventilation data applies to the Ventilations, CPR and HPCPR protocols.
        /// </summary>
        public bool IsFirstSessionVentilationAvailable => FirstSession.Protocol == ResuscitationProtocolType.Ventilations
                                                          || FirstSession.Protocol == ResuscitationProtocolType.CPR
                                                          || FirstSession.Protocol == ResuscitationProtocolType.HPCPR;

        /// <summary>
        /// Compressions and compression fraction share the same protocol set: Compressions, CPR and
        /// HPCPR.
        /// </summary>
        public bool IsFirstSessionCompressionsAvailable => FirstSession.Protocol == ResuscitationProtocolType.Compressions
                                                           || FirstSession.Protocol == ResuscitationProtocolType.CPR
                                                           || FirstSession.Protocol == ResuscitationProtocolType.HPCPR;

        public bool IsFirstSessionChestCompressionFractionAvailable => FirstSession.Protocol == ResuscitationProtocolType.Compressions
                                                                       || FirstSession.Protocol == ResuscitationProtocolType.CPR
                                                                       || FirstSession.Protocol == ResuscitationProtocolType.HPCPR;

        /// <summary>
        /// Only plain CPR shows ventilation rate; HPCPR does not.
        /// </summary>
        public bool IsFirstSessionVentilationRateAvailable => FirstSession.Protocol == ResuscitationProtocolType.CPR;
        /// <summary>
        /// A session without a Score reports 0 rather than null.
        /// </summary>
        public int FirstSessionCompressionScore => FirstSession.Score?.CompressionScore ?? 0;
        public int FirstSessionVentilationScore => FirstSession.Score?.VentilationScore ?? 0;
        /// <summary>
        /// Reads CompressionPercent from the compression summary, while FirstSessionCCFScore reads
        /// CompressionFractionPercent from the fraction summary.
        /// </summary>
        public int FirstSessionChestCompressionFractionScore => FirstSessionSummaryStatisticCompression.CompressionPercent;
        /// <summary>
        /// Formats compressions to ventilations per cycle, e.g. 30 and 2 give "30 : 2"; a missing
        /// summary leaves that side empty.
        /// </summary>
        public string FirstSessionAverageCycle => $"{FirstSessionSummaryStatisticCompression?.AverageNumberOfCompressionsPerCycle} : {FirstSessionSummaryStatisticVentilation?.AverageNumberOfVentilationsPerCycle}";
        public bool IsFirstSessionHPCPRProtocol => FirstSessionProtocol == ResuscitationProtocolType.HPCPR;
        /// <summary>
        /// Dereferences SessionStatistic and its fraction summary with no null guards.
        /// </summary>
        public int FirstSessionCCFScore => FirstSession.SessionStatistic.SummaryStatisticChestCompressionFraction.CompressionFractionPercent;

        /// <summary>
        /// Public setter with an equality check so repeated assignments from
        /// InitializeImprovementTips do not re-notify.
        /// </summary>
        public ImprovementTip FirstSessionFirsTip
        {
            get => _firstSessionFirsTip;
            set
            {
                if (Equals(_firstSessionFirsTip, value))
                {
                    return;
                }

                _firstSessionFirsTip = value;

                RaisePropertyChanged(() => FirstSessionFirsTip);
            }
        }

        public ImprovementTip FirstSessionSecondTip
        {
            get => _firstSessionSecondTip;
            set
            {
                if (Equals(_firstSessionSecondTip, value))
                {
                    return;
                }

                _firstSessionSecondTip = value;

                RaisePropertyChanged(() => FirstSessionSecondTip);
            }
        }

        /// <summary>
        /// When CompressionRateLimits is null the right side is a null nullable value, and the
        /// lifted comparison yields false; e.g. rate 110 against a minimum of 100 gives true, and
        /// an equal rate gives false.
        /// </summary>
        public bool FirstSessionMeanDepthBarAvailable => 
            FirstSessionSummaryStatisticCompression.CompressionRate >
            FirstSessionSummaryStatisticCompression.CompressionRateLimits?.MinimumValueForGoodRelease;
        /// <summary>
        /// Null when the session has no DeviceInfo.
        /// </summary>
        public string FirstSessionManikinType => FirstSession.DeviceInfo?.ManikinType;
        /// <summary>
        /// Falls back to 0 when CprData or its compression statistics are missing; the ventilation
        /// count below does the same.
        /// </summary>
        public int FirstSessionTotalNumberOfCompressions => FirstSession.CprData?.GeneralCompressionStatistics?.TotalNumberOfCompressions ?? 0;
        public int FirstSessionTotalNumberOfVentilations => FirstSession.CprData?.GeneralVentilationStatistics?.NumberOfVentilations ?? 0;

        /// <summary>
        /// Mirrors FirstSession for the second column and raises notifications only for Second*
        /// names.
        /// </summary>
        public TraningSessionDataModel SecondSession
        {
            get => _secondSession;
            private set
            {
                if (Equals(_secondSession, value))
                {
                    return;
                }

                _secondSession = value;

                RaisePropertyChanged(() => SecondSessionTitle);
                RaisePropertyChanged(() => SecondSessionProtocol);
                RaisePropertyChanged(() => IsSecondSessionHPCPRProtocol);
                RaisePropertyChanged(() => SecondSessionUpperLimit);
                RaisePropertyChanged(() => SecondSessionLowerLimit);
                RaisePropertyChanged(() => SecondSessionSummaryStatisticCompression);
                RaisePropertyChanged(() => SecondSessionChestCompressionFractionScore);
                RaisePropertyChanged(() => SecondSessionAverageCycle);
                RaisePropertyChanged(() => SecondSessionMeanDepthBarAvailable);
                RaisePropertyChanged(() => SecondSessionSummaryStatisticVentilation);
                RaisePropertyChanged(() => SecondSessionSummaryStatisticChestCompressionFraction);
                RaisePropertyChanged(() => IsSecondSessionHandPositionEnabled);
                RaisePropertyChanged(() => HasSecondSessionIsAverageVolumeEnabled);
                RaisePropertyChanged(() => IsSecondSessionVentilationAvailable);
                RaisePropertyChanged(() => IsSecondSessionCompressionsAvailable);
                RaisePropertyChanged(() => IsSecondSessionChestCompressionFractionAvailable);
                RaisePropertyChanged(() => IsSecondSessionVentilationRateAvailable);
                RaisePropertyChanged(() => SecondSessionCompressionScore);
                RaisePropertyChanged(() => SecondSessionVentilationScore);
                RaisePropertyChanged(() => SecondSessionCCFScore);
                RaisePropertyChanged(() => SecondSessionManikinType);
                RaisePropertyChanged(() => SecondSessionTotalNumberOfCompressions);
                RaisePropertyChanged(() => SecondSessionTotalNumberOfVentilations);
                RaisePropertyChanged(() => SecondSession);
            }
        }

        /// <summary>
        /// Like FirstSessionTitle, tolerates a null session by leaving the title part empty.
        /// </summary>
        public string SecondSessionTitle => $"{Resources.ResultDetailsView_Session_Results} - {SecondSession?.Title}";

        public ResuscitationProtocolType SecondSessionProtocol => SecondSession.Protocol;

        /// <summary>
        /// Same firmware rule as the first session: qualitative labels unless the firmware is
        /// Resusci.
        /// </summary>
        public string SecondSessionUpperLimit => SecondSession.DeviceInfo.DeviceFirmwareType != DeviceFirmwareType.Resusci
            ? Resources.High
            : $"{SecondSession.Limits.VentilationLimits.UpperLimit} {Resources.Ml}";
        public string SecondSessionLowerLimit => SecondSession.DeviceInfo.DeviceFirmwareType != DeviceFirmwareType.Resusci
            ? Resources.Good
            : $"{SecondSession.Limits.VentilationLimits.LowerLimit} {Resources.Ml}";

        public SummaryStatisticCompressionModel SecondSessionSummaryStatisticCompression =>
            SecondSession.SessionStatistic?.SummaryStatisticCompression;

        public SummaryStatisticVentilationModel SecondSessionSummaryStatisticVentilation =>
            SecondSession.SessionStatistic?.SummaryStatisticVentilation;

        public SummaryStatisticChestCompressionFractionModel SecondSessionSummaryStatisticChestCompressionFraction => 
            SecondSession.SessionStatistic?.SummaryStatisticChestCompressionFraction;
       
        /// <summary>
        /// Both the manikin capability and the session's feedback flag must be true.
        /// </summary>
        public bool IsSecondSessionHandPositionEnabled =>
            SecondSession.IsHandPositionAvailable && SecondSession.HasHandPositionFeedbackTurnOn;

        /// <summary>
        /// Also excluded for Little firmware, as for the first session.
        /// </summary>
        public bool HasSecondSessionIsAverageVolumeEnabled =>
            IsSecondSessionHandPositionEnabled && SecondSession.DeviceInfo.DeviceFirmwareType != DeviceFirmwareType.Little;

        /// <summary>
        /// The three availability rules below repeat the first session's protocol sets.
        /// </summary>
        public bool IsSecondSessionVentilationAvailable => SecondSession.Protocol == ResuscitationProtocolType.Ventilations
                                                          || SecondSession.Protocol == ResuscitationProtocolType.CPR
                                                          || SecondSession.Protocol == ResuscitationProtocolType.HPCPR;

        public bool IsSecondSessionCompressionsAvailable => SecondSession.Protocol == ResuscitationProtocolType.Compressions
                                                           || SecondSession.Protocol == ResuscitationProtocolType.CPR
                                                           || SecondSession.Protocol == ResuscitationProtocolType.HPCPR;

        public bool IsSecondSessionChestCompressionFractionAvailable => SecondSession.Protocol == ResuscitationProtocolType.Compressions
                                                                       || SecondSession.Protocol == ResuscitationProtocolType.CPR
                                                                       || SecondSession.Protocol == ResuscitationProtocolType.HPCPR;

        public bool IsSecondSessionVentilationRateAvailable => SecondSession.Protocol == ResuscitationProtocolType.CPR;
        public int SecondSessionCompressionScore => SecondSession.Score?.CompressionScore ?? 0;
        public int SecondSessionVentilationScore => SecondSession.Score?.VentilationScore ?? 0;
        /// <summary>
        /// Same source as the first session: the compression summary's CompressionPercent.
        /// </summary>
        public int SecondSessionChestCompressionFractionScore => SecondSessionSummaryStatisticCompression.CompressionPercent;
        public string SecondSessionAverageCycle => $"{SecondSessionSummaryStatisticCompression?.AverageNumberOfCompressionsPerCycle} : {SecondSessionSummaryStatisticVentilation?.AverageNumberOfVentilationsPerCycle}";
        public bool IsSecondSessionHPCPRProtocol => SecondSessionProtocol == ResuscitationProtocolType.HPCPR;
        /// <summary>
        /// No null guards on the statistics chain.
        /// </summary>
        public int SecondSessionCCFScore => SecondSession.SessionStatistic.SummaryStatisticChestCompressionFraction.CompressionFractionPercent;

        public ImprovementTip SecondSessionFirsTip
        {
            get => _secondSessionFirsTip;
            set
            {
                if (Equals(_secondSessionFirsTip, value))
                {
                    return;
                }

                _secondSessionFirsTip = value;

                RaisePropertyChanged(() => SecondSessionFirsTip);
            }
        }

        public ImprovementTip SecondSessionSecondTip
        {
            get => _secondSessionSecondTip;
            set
            {
                if (Equals(_secondSessionSecondTip, value))
                {
                    return;
                }

                _secondSessionSecondTip = value;

                RaisePropertyChanged(() => SecondSessionSecondTip);
            }
        }

        /// <summary>
        /// Same lifted comparison: false when the rate limits are missing or the rate is not
        /// strictly above the good-release minimum.
        /// </summary>
        public bool SecondSessionMeanDepthBarAvailable =>
            SecondSessionSummaryStatisticCompression.CompressionRate >
            SecondSessionSummaryStatisticCompression.CompressionRateLimits?.MinimumValueForGoodRelease;

        public string SecondSessionManikinType => SecondSession.DeviceInfo?.ManikinType;
        /// <summary>
        /// Counts fall back to 0 when CPR data is missing.
        /// </summary>
        public int SecondSessionTotalNumberOfCompressions => SecondSession.CprData?.GeneralCompressionStatistics?.TotalNumberOfCompressions ?? 0;
        public int SecondSessionTotalNumberOfVentilations => SecondSession.CprData?.GeneralVentilationStatistics?.NumberOfVentilations ?? 0;
        #endregion

        #region Commands

        /// <summary>
        /// Created once in the constructor; the view binds it.
        /// </summary>
        public IMvxCommand ShowNotAvailableDialogCommand { get; }

        #endregion

        /// <summary>
        /// Services arrive through MvvmCross construction; only the command is built here, since
        /// sessions arrive later through Prepare.
        /// </summary>
        public CompareViewModel(
            ISessionsService sessionsService,
            IDialogService dialogService,
            IPhoneActionService phoneActionService)
        {
            this.sessionsService = sessionsService;
            this.dialogService = dialogService;
            this.phoneActionService = phoneActionService;

            ShowNotAvailableDialogCommand = new MvxAsyncCommand(OnShowNotAvailableDialogAsync);
        }

        #region Navigation

        /// <summary>
        /// MvvmCross calls Prepare before Initialize, and going through the private setters is what
        /// fires the change notifications.
        /// </summary>
        public override void Prepare(CompareParameter parameter)
        {
            FirstSession = parameter.FirstSession;
            SecondSession = parameter.SecondSession;
        }

        public override Task Initialize()
        {
            // DeviceInfo is the Xamarin.Essentials alias; only phones are locked to landscape, and
            // other idioms keep their orientation.
            if(DeviceInfo.Idiom == DeviceIdiom.Phone)
                phoneActionService.LockLandscapeOrientation();

            // Runs after Prepare, because it reads both sessions and would throw if either were
            // null.
            InitializeImprovementTips();

            return base.Initialize();
        }

        protected override async Task OnGoBackAsync()
        {
            // Unlock runs on every device, including tablets that were never locked, and comes
            // before navigation so it happens while this page is still current.
            phoneActionService.UnlockOrientation();

            await Task.Delay(100);

            // Base back navigation runs only after the unlock and the 100 ms wait have finished.
            await base.OnGoBackAsync();
        }
        #endregion

        /// <summary>
        /// Tips are computed only when a session's Tips is null and are stored back on that session
        /// model, so a session that already has tips keeps them and the service is not called.
        /// </summary>
        private void InitializeImprovementTips()
        {
            if(FirstSession.Tips == null)
                FirstSession.Tips = sessionsService.GetTipForImprovement(FirstSession);

            // ElementAtOrDefault returns null past the end, so a list with one tip leaves the
            // second tip null, and a null Tips list leaves both null.
            FirstSessionFirsTip = FirstSession.Tips?.ElementAtOrDefault(0);
            FirstSessionSecondTip = FirstSession.Tips?.ElementAtOrDefault(1);

            if(SecondSession.Tips == null)
                SecondSession.Tips = sessionsService.GetTipForImprovement(SecondSession);

            SecondSessionFirsTip = SecondSession.Tips?.ElementAtOrDefault(0);
            SecondSessionSecondTip = SecondSession.Tips?.ElementAtOrDefault(1);
        }

        /// <summary>
        /// Logs the press under AnalyticsTitle first, then returns the toast task so the async
        /// command awaits the toast.
        /// </summary>
        private Task OnShowNotAvailableDialogAsync()
        {
            AnalyticProvider.TrackEvent(AnalyticsTitle, Zalrevel.Events.Models.Enums.InteractionType.Press,
                "Not Available Button", Zalrevel.Events.Models.Enums.EventType.UiInteraction);
            return dialogService.ShowToastAsync(Resources.FunctionNotAvailable_UseResusci);
        }
    }
}
