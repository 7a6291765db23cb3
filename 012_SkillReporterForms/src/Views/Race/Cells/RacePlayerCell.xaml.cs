/*
 * Animates one player's row in a race: the ambulance and the road mask move together across the
 * road at a speed set by the view model's score, and three star checkpoints rise and fall as the
 * ambulance reaches them. The AmbulanceMovement handler is moved to each new view model on a
 * binding change. The finish, session-start and disconnect handlers are attached only while the
 * view is shown. Session start and disconnect reset positions and rebuild the checkpoint list;
 * until then that list is null and checkpoint checks do nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SkillReporter.Core.Infrastructure.Events;
using SkillReporter.Core.Presentation.ViewModels;
using SkillReporter.Core.Presentation.ViewModels.Race.Items;
using SkillReporter.Forms.Infrastructure.Extensions;
using SkillReporter.Forms.Infrastructure.Models;
using Base = SkillReporter.Forms.Views.Base;

namespace SkillReporter.Forms.Views.Race.Cells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RacePlayerCell : Base.BaseContentView<RacePlayerItemViewModel>
    {
        /// <summary>
        /// Name under which the combined animation is committed, so later speed updates and resets
        /// can abort it before starting another.
        /// </summary>
        const string AmbulanceAnimationName = "AmbulanceTranslation";

        List<CheckPoint> checkPoints;
        /// <summary>
        /// Set once no star is Inactive or Active, so later speed updates skip checkpoint checks
        /// until SetDefaultData clears it.
        /// </summary>
        bool allCheckPointsPassed;
        /// <summary>
        /// The view model that currently holds the SetSpeed handler, kept so the handler can be
        /// detached from it later.
        /// </summary>
        RacePlayerItemViewModel movementViewModel;

        public RacePlayerCell()
        {
            InitializeComponent();
        }
        
        protected override void OnBindingContextChanged()
        {
            // The handler is moved from the previous view model to the current one on every binding context change.
            if (movementViewModel != null)
            {
                movementViewModel.AmbulanceMovement -= SetSpeed;
            }
            movementViewModel = ViewModel;
            ViewModel.AmbulanceMovement += SetSpeed;
            base.OnBindingContextChanged();
        }

        protected override void OnViewAppeared()
        {
            ViewModel.PlayerFinished += OnPlayerFinished;
            ViewModel.SessionStarted += OnSessionStarted;
            ViewModel.DeviceDisconnected += OnDeviceDisconnected;
        }

        protected override void OnViewDisappeared()
        {
            ViewModel.PlayerFinished -= OnPlayerFinished;
            ViewModel.SessionStarted -= OnSessionStarted;
            ViewModel.DeviceDisconnected -= OnDeviceDisconnected;
        }

        void OnPlayerFinished(object sender, EventArgs e)
        {
            if (ViewModel.IsFinished)
            {
                Device.BeginInvokeOnMainThread(() => Finished());
            }
        }

        void OnSessionStarted(object sender, bool started)
        {
            Device.BeginInvokeOnMainThread(() => SetDefaultData());
        }

        void OnDeviceDisconnected(object sender, EventArgs e)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                SetSpeed(0);
                FirstStarImage.TranslationY = 0;
                SecondStarImage.TranslationY = 0;
                ThirdStarImage.TranslationY = 0;

                SetDefaultData();
            });
        }

        void SetSpeed(double totalScore)
        {
            // The running animation is always aborted first, so a zero score or a stopped race
            // leaves the ambulance where it is.
            this.AbortAnimation(AmbulanceAnimationName);
            if (Math.Round(totalScore, 2) == 0 || !ViewModel.IsRunning)
            {
                return;
            }

            var maxValue = Road.Width - AmbulanceImage.Width;
            var remainingValue = maxValue - AmbulanceImage.TranslationX;
            // Time left is the race duration scaled by the share of road still ahead, then
            // stretched inversely to the score. Example: road 1000, ambulance 100, so maxValue
            // 900; at TranslationX 450 half remains, and a 60000 ms race leaves 30000 ms; a score
            // of 50 gives coefficient 2 and 60000 ms, while a score of 200 gives 15000 ms.
            var remainingDuration = ViewModel.RaceDuration.TotalMilliseconds * (remainingValue / maxValue);
            var speedCoefficient = 100 / Math.Round(totalScore, 2);
            var roadTranslationDuration = Convert.ToUInt32(remainingDuration * speedCoefficient);

            var animation = new Animation();
            var ambulanceAnimation = new Animation(x => AmbulanceImage.TranslationX = x, AmbulanceImage.TranslationX, maxValue);
            var roadMaskAnimation = new Animation(x => RoadMask.TranslationX = x, RoadMask.TranslationX, maxValue);
            animation.Add(0, 1, ambulanceAnimation);
            animation.Add(0, 1, roadMaskAnimation);

            // Ticks every 16 ms; the run counts as finished only when it reaches the end without
            // being aborted by a newer speed update.
            animation.Commit(
                this,
                AmbulanceAnimationName,
                16,
                roadTranslationDuration,
                null,
                (d, aborted) =>
                {
                    if (!aborted)
                    {
                        ViewModel.IsFinished = true;
                    }
                });

            // Checkpoints are checked once per speed update, not per frame, so stars change only
            // when a new score arrives.
            if (!allCheckPointsPassed)
            {
                ValidateCheckPoints();
            }
        }

        void Finished()
        {
            if (ViewModel.IsDisappeared)
            {
                return;
            }

            SetSpeed(0);

            // Slides the mask across the whole road in 500 ms, past the end of the range that
            // SetSpeed animates.
            RoadMask.TranslateTo(Road.Width, RoadMask.TranslationY, 500);
            FirstStarImage.TranslationY = 0;
            SecondStarImage.TranslationY = 0;
            ThirdStarImage.TranslationY = 0;
            AfterFinishLine.BackgroundColor = AmbulanceImage.BodyColor;
        }

        void ValidateCheckPoints()
        {
            // Each call advances at most one star per stage. The first Inactive star becomes
            // Active and rises by the ambulance height once its left edge is behind the
            // ambulance's front. The first Active star becomes Passed and drops back once its edge
            // is behind the ambulance's rear.
            var active = checkPoints?.FirstOrDefault(checkPoint => checkPoint.State == CheckPointState.Inactive);
            if (active != null && active.Image.X < AmbulanceImage.X + AmbulanceImage.TranslationX + AmbulanceImage.Width)
            {
                active.State = CheckPointState.Active;
                active.Image.Source = "resource://SkillReporter.Forms.Resources.race_active_star.svg";
                active.Image.TranslateTo(active.Image.TranslationX, active.Image.TranslationY - AmbulanceImage.Height, 750);
            }

            var passed = checkPoints?.FirstOrDefault(checkPoint => checkPoint.State == CheckPointState.Active);
            if (passed != null && passed.Image.X < AmbulanceImage.X + AmbulanceImage.TranslationX)
            {
                passed.State = CheckPointState.Passed;
                passed.Image.TranslateTo(passed.Image.TranslationX, passed.Image.TranslationY + AmbulanceImage.Height, 750);
            }

            if (checkPoints != null && !checkPoints.Any(checkPoint => checkPoint.State == CheckPointState.Inactive || checkPoint.State == CheckPointState.Active))
            {
                allCheckPointsPassed = true;
            }
        }

        void SetDefaultData()
        {
            // Undoes the finish-line colour set in Finished.
            AfterFinishLine.BackgroundColor = RoadMask.BackgroundColor;
            AmbulanceImage.TranslationX = 0;
            RoadMask.TranslationX = 0;
            allCheckPointsPassed = false;

            SetDefaultStar(FirstStarImage);
            SetDefaultStar(SecondStarImage);
            SetDefaultStar(ThirdStarImage);
            // Rebuilt on every reset, in first, second, third order, which sets the order in which
            // stars progress.
            checkPoints = new List<CheckPoint>
            {
                new CheckPoint(FirstStarImage),
                new CheckPoint(SecondStarImage),
                new CheckPoint(ThirdStarImage)
            };
        }

        void SetDefaultStar(Controls.TintedCachedImage star)
        {
            star.TranslationY = 0;
            star.Source = "resource://SkillReporter.Forms.Resources.race_inactive_star.svg";
        }
    }
}
