/*
 * Pulses the ambulance image whenever the cell's view model raises a "CompressionComplete"
 * property change. It subscribes to the view model's PropertyChanged while the view is visible and
 * unsubscribes when it disappears. Each pulse is a one-second named animation that scales the
 * image up to 1.5 and back to 1.0, and a pulse already running is not restarted.
 */
using MvvmCross.ViewModels;
using SkillReporter.Forms.Views.Base;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SkillReporter.Forms.Views.Race.Cells
{
    public partial class PlayerCell : BaseContentView
    {
        /// <summary>
        /// The same name is used for the running check, the abort and the commit, so all three act
        /// on one animation.
        /// </summary>
        const string AmbulanceAnimationName = "ambulance";

        public PlayerCell()
        {
            InitializeComponent();
        }

        protected override void OnViewAppeared()
        {
            // Only an MvxViewModel data context is subscribed; any other context never triggers a
            // pulse.
            if (DataContext is MvxViewModel viewModel)
            {
                viewModel.PropertyChanged += OnViewModelPropertyChanged;
            }
        }

        protected override void OnViewDisappeared()
        {
            if (DataContext is MvxViewModel viewModel)
            {
                viewModel.PropertyChanged -= OnViewModelPropertyChanged;
            }
        }

        private void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "CompressionComplete":
                    SetBreathe();
                    break;
                default:
                    break;
            }
        }

        private void SetBreathe()
        {
            // Stops repeated notifications from restarting or stacking a pulse that is still in
            // progress.
            if (this.AnimationIsRunning(AmbulanceAnimationName))
            {
                return;
            }

            this.AbortAnimation(AmbulanceAnimationName);

            var animation = new Animation();

            // Covers the first half of the run: starting from a scale of 1.0, it reaches 1.5 after
            // 500 of the 1000 ms.
            var up = new Animation(d => { AmbulanceImage.Scale = d; }, AmbulanceImage.Scale, 1.5, Easing.SinIn);
            animation.Add(0, 0.5, up);

            var down = new Animation(d => { AmbulanceImage.Scale = d; }, 1.5, 1.0, Easing.SinOut);
            animation.Add(0.5, 1, down);

            // Ticks every 16 ms for 1000 ms in total.
            animation.Commit(this, AmbulanceAnimationName, 16, 1000, finished: (d, aborted) =>
            {
                if (aborted)
                {
                    return;
                }

                Finished();
            });
        }

        private void Finished()
        {
            this.AbortAnimation(AmbulanceAnimationName);
            // Sets the final scale to exactly 1.0 after a pulse that completed without being
            // aborted.
            AmbulanceImage.Scale = 1.0;
        }
    }
}
