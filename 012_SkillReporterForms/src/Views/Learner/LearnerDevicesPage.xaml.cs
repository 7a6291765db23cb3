/*
 * Pulses the connected-manikin image each time the view model reports a change to
 * CompressionComplete. When a binding context arrives, the image gets a bundled fallback source
 * and the selected manikin. While the page is visible it listens to the view model's property
 * changes. Each pulse is a one-second animation that scales the image up to 1.5 and back, then
 * snaps the scale to exactly 1.
 */
using MvvmCross.Forms.Presenters.Attributes;
using MvvmCross.ViewModels;
using SkillReporter.Core.Presentation.ViewModels.Learner;
using SkillReporter.Forms.Views.Base;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SkillReporter.Forms.Views.Learner
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [MvxContentPagePresentationAttribute(WrapInNavigationPage = true, Animated = false)]
    public partial class LearnerDevicesPage : BaseContentPage<LearnerDevicesViewModel>
    {
        /// <summary>
        /// This single name keys the running check, the abort and the commit, so they all refer to
        /// the same pulse.
        /// </summary>
        private const string ManikinAnimationName = "ConnectedManikin";

        #region Constructors

        public LearnerDevicesPage()
        {
            InitializeComponent();            
        }

        #endregion

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // A null context means there is no view model to read the selected manikin from, so
            // setup is skipped.
            if (BindingContext == null) return;

            // The fallback is loaded from this assembly, so the resource name must match an
            // embedded resource there.
            ConnectedManikinImage.DefaultSource = ImageSource.FromResource(
                "SkillReporter.Forms.Images.manikin-battery-percent-0.svg",
                typeof(LearnerDevicesPage).Assembly);

            ConnectedManikinImage.BindedModel = ViewModel.SelectedManikin;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (DataContext is MvxViewModel vm)
            {
                // The subscription is made here and removed in OnDisappearing, so pulses only
                // start while the page is shown.
                vm.PropertyChanged += OnViewModelPropertyChanged;
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            if (DataContext is MvxViewModel vm)
            {
                vm.PropertyChanged -= OnViewModelPropertyChanged;
            }
        }

        private void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Any change notice for this property starts a pulse, whatever its new value.
            if (e.PropertyName == nameof(ViewModel.CompressionComplete))
            {
                SetBreathe();
            }
        }

        void SetBreathe()
        {
            // If breaths are playing on top of one another, the animation will skips from a scale of 1.4 to 1.
            if (this.AnimationIsRunning(ManikinAnimationName)) return;

            // kill any existing animations
            this.AbortAnimation(ManikinAnimationName);

            // setup new animtion
            var animation = new Xamarin.Forms.Animation();
            // The grow phase starts from the current scale rather than 1. With scale 1, it runs 1
            // to 1.5 over the first 500 ms, then 1.5 to 1 over the last 500 ms.
            var expandAction = new Xamarin.Forms.Animation(x => ConnectedManikinImage.Scale = x,
                  ConnectedManikinImage.Scale, 1.5, Easing.SinIn);
            animation.Add(0, 0.5, expandAction);
            var backAction = new Xamarin.Forms.Animation(x => ConnectedManikinImage.Scale = x,
                1.5, 1, Easing.SinOut);
            animation.Add(0.5, 1, backAction);

            // run new animation
            animation.Commit(this, ManikinAnimationName, length: 1000, easing: null,
                finished: (d, aborted) =>
                {
                    // An aborted pulse skips the reset, so the image keeps whatever scale it had
                    // reached.
                    if (!aborted)
                    {
                        Finished();
                    }
                },
                repeat: () => false);

        }

        private void Finished()
        {
            this.AbortAnimation(ManikinAnimationName);
            // This sets the scale back to exactly 1 after the eased return.
            ConnectedManikinImage.Scale = 1;
        }
    }
}
