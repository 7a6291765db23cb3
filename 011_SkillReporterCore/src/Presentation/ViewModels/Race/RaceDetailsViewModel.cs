/*
 * Backs a race results screen. Prepare copies the players from the navigation parameter into
 * Players, and the Players setter re-raises the podium and count properties that are derived from
 * it. The open and close player commands toggle a single SelectedPlayer, and
 * IsDetailsGameAvailable follows that selection. When the view appears a celebration sound plays.
 * Each navigation command first closes back to an earlier screen and then closes this one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Zalrevel.Events.Models.Enums;
using MvvmCross.Commands;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using SkillReporter.Core.Infrastructure;
using SkillReporter.Core.Infrastructure.Messages;
using SkillReporter.Core.Models.Race;
using SkillReporter.Core.Presentation.ViewModels.Base;
using SkillReporter.Core.Presentation.ViewModels.Devices;
using SkillReporter.Core.Services.Analytics;
using SkillReporter.Core.Services.ApplicationServices.PhoneAction;
using SkillReporter.Core.Services.Audio;
using SkillReporter.Core.Presentation.Navigation.Parameters;

namespace SkillReporter.Core.Presentation.ViewModels.Race
{
    public  class RaceDetailsViewModel: BaseViewModel<RaceDetailsParameter>
    {
        #region Fields

        private readonly IPhoneActionService phoneActionService;
        private readonly IAudioPlayerService audioPlayerService;
        private readonly IMvxMessenger mvxMessenger;

        /// <summary>
        /// Null until Prepare assigns it. The podium properties call FirstOrDefault on it, which
        /// throws on null, so they must not be read before then. IsItemCountHasMaxCount uses ?.
        /// instead and yields false for null.
        /// </summary>
        private IEnumerable<RacePlayer> players;
        private RacePlayer selectedPlayer;

        #endregion

        #region Properties

        public override string AnalyticsTitle => "Race Details";

        public bool IsDetailsGameAvailable => SelectedPlayer != null;

        /// <summary>
        /// Picks the first player whose WinningPlace is 1, or null if none has it. Second and third
        /// place work the same way.
        /// </summary>
        public RacePlayer FirstPlayer =>
            Players.FirstOrDefault(i => i.WinningPlace == 1);

        public RacePlayer SecondPlayer =>
            Players.FirstOrDefault(i => i.WinningPlace == 2);

        public RacePlayer ThirdPlayer =>
            Players.FirstOrDefault(i => i.WinningPlace == 3);

        public RacePlayer SelectedPlayer
        {
            get => selectedPlayer;
            set
            {
                // An equal value returns early. Otherwise SetProperty raises the change for
                // SelectedPlayer, and IsDetailsGameAvailable is raised only when SetProperty
                // reports a change.
                if (Equals(selectedPlayer, value))
                {
                    return;
                }

                if (SetProperty(ref selectedPlayer, value))
                {
                    RaisePropertyChanged(() => IsDetailsGameAvailable);
                }
            }
        }

        /// <summary>
        /// Returns all players.
        /// </summary>
        /// <value>Returns all players in <see cref="IEnumerable{T}"/> type.</value>
        /// <remarks>Raises all properties, when <see cref="Players"/> value is changed.</remarks>
        public IEnumerable<RacePlayer> Players
        {
            get => players;
            set
            {
                if (Equals(players, value))
                {
                    return;
                }

                // Assigned directly rather than through SetProperty, so every property derived
                // from Players is raised by hand below. A new derived property needs its own raise
                // here or bound views will show stale values.
                players = value;

                RaisePropertyChanged(() => FirstPlayer);
                RaisePropertyChanged(() => SecondPlayer);
                RaisePropertyChanged(() => ThirdPlayer);
                RaisePropertyChanged(() => IsItemCountHasMaxCount);
                RaisePropertyChanged(() => Players);
            }
        }

        /// <summary>
        /// Returns, if <see cref="Players"/> count is more than 4 or not
        /// </summary>
        /// <value>Returns 'true' if <see cref="Players"/> count is more than 4 or 'false' if not</value>
        public bool IsItemCountHasMaxCount =>
            Players?.Count() > 4;

        public MvxCommand<RacePlayer> OpenPlayerDetailsCommand { get; }

        public MvxCommand ClosePlayerDetailsCommand { get; }

        public MvxAsyncCommand OpenTrainingCommand { get; }

        public MvxAsyncCommand OpenTipsCommand { get; }

        #endregion

        #region Constructor
        public RaceDetailsViewModel(IPhoneActionService phoneActionService, 
            IAudioPlayerService audioPlayerService,
            IMvxMessenger mvxMessenger)
        {
            this.phoneActionService = phoneActionService;
            this.audioPlayerService = audioPlayerService;
            this.mvxMessenger = mvxMessenger;

            OpenPlayerDetailsCommand = new MvxCommand<RacePlayer>(OnOpenPlayerDetails);
            ClosePlayerDetailsCommand = new MvxCommand(OnClosePlayerDetails);
            OpenTrainingCommand = new MvxAsyncCommand(OnOpenTrainingAsync);
            OpenTipsCommand = new MvxAsyncCommand(OnOpenTipsAsync);
        }
        #endregion

        #region Public methods

        /// <summary>
        /// Prepare runs before the view binds, so the podium properties already have data on first
        /// read.
        /// </summary>
        public override void Prepare(RaceDetailsParameter parameter) =>
            Players = parameter.Players;

        public override void ViewAppeared()
        {
            // Plays on each ViewAppeared call, not only the first time the view is shown.
            audioPlayerService.Play("Audio.Celebration.mp3");

            base.ViewAppeared();
        }

        #endregion

        #region Private methods

        private void OnOpenPlayerDetails(RacePlayer player)
        {
            AnalyticProvider.TrackEvent(AnalyticsTitle, InteractionType.Click, "Player Details Button", EventType.SuccessfulFinish, null);

            // A player with WinningPlace 0 clears the selection instead of being selected, so only
            // placed players can have details open.
            if (player.WinningPlace == 0)
            {
                SelectedPlayer = null;
                return;
            }

            // Compares by Index to toggle the selection. With Index 2 selected, tapping Index 2
            // sets null, and tapping Index 5 selects that player instead.
            SelectedPlayer = SelectedPlayer?.Index == player.Index ? null : player;
        }

        private void OnClosePlayerDetails()
        {
            AnalyticProvider.TrackEvent(AnalyticsTitle, InteractionType.Click, "Close Player Details Button", EventType.SuccessfulFinish, null);

            SelectedPlayer = null;
        }

        private async Task OnOpenTrainingAsync()
        {
            AnalyticProvider.TrackEvent(AnalyticsTitle, InteractionType.Click, "Training Button", EventType.SuccessfulFinish, null);

            // Orientation is unlocked first. Then the stack closes back to the training devices
            // screen, and finally GoBack closes this page.
            phoneActionService.UnlockOrientation();

            await NavigationService.CloseToView<TrainingDevicesViewModel>();

            await GoBack.ExecuteAsync();
        }

        /// <summary>
        /// The steps run in sequence: the RaceTipsMessage is published only after CloseToView
        /// completes, and this page closes last.
        /// </summary>
        private async Task OnOpenTipsAsync()
        {
            AnalyticProvider.TrackEvent(AnalyticsTitle, InteractionType.Click, "Open Tips Button", EventType.SuccessfulFinish, null);

            // Close to players page
            await NavigationService.CloseToView<PlayersViewModel>();

            // Open race tips
            mvxMessenger.Publish(new RaceTipsMessage(this, true));

            // Close race details page
            await GoBack.ExecuteAsync();
        }

        #endregion
    }
}
