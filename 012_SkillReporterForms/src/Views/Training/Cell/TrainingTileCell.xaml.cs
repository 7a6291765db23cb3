/*
 * Shows a tappable tile with a title and image for one training kind, and runs a command after a
 * short press animation. When the binding context is a TrainingNavigationItemViewModel, the title,
 * image and command all come from that item. Otherwise only the title is set, from the bindable
 * TrainingType. GetText and GetImageSource map the same five enum values to a title and to an
 * embedded SVG path.
 */
using SkillReporter.Core.Models.Enums;
using SkillReporter.Core.Presentation.Localization;
using AppResources = SkillReporter.Core.Presentation.Localization.Resources;
using SkillReporter.Core.Presentation.ViewModels.Training.Items;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SkillReporter.Forms.Views.Training.Cell
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TrainingTileCell : ContentView
    {
        /// <summary>
        /// Declared as a one-way bindable property, but OnBindingContextChanged assigns it directly
        /// from the item view model whenever that item is the context.
        /// </summary>
        public static readonly BindableProperty CommandProperty =
            BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(TrainingTileCell), default(ICommand), BindingMode.OneWay);

        public static readonly BindableProperty IsImageVisibleProperty =
            BindableProperty.Create(nameof(IsImageVisible), typeof(bool), typeof(TrainingTileCell), true, BindingMode.OneWay);

        /// <summary>
        /// Used only as the title source when the binding context is not an item view model.
        /// </summary>
        public static readonly BindableProperty TrainingTypeProperty =
            BindableProperty.Create(nameof(TrainingType), typeof(TrainingNavigationType), typeof(TrainingTileCell), null, BindingMode.OneWay);

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        public bool IsImageVisible
        {
            get => (bool)GetValue(IsImageVisibleProperty);
            set => SetValue(IsImageVisibleProperty, value);
        }

        public TrainingNavigationType TrainingType
        {
            get => (TrainingNavigationType)GetValue(TrainingTypeProperty);
            set => SetValue(TrainingTypeProperty, value);
        }

        public TrainingTileCell()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Runs on every binding context change. In the else branch the image source and command
        /// keep whatever values they already had.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            if (BindingContext is TrainingNavigationItemViewModel itemViewModel)
            {
                ControlLabel.Text = GetText(itemViewModel.TrainingType);
                ImageButton.Source = GetImageSource(itemViewModel.TrainingType);

                // Setting the property goes through SetValue, so the tap handler runs the item's
                // command.
                Command = itemViewModel.Command;
            }
            else
            {
                ControlLabel.Text = GetText(TrainingType);
            }
        }

        private static string GetText(TrainingNavigationType type)
        {
            // An unlisted type gives an empty title. The Aed title is a fixed string, not
            // a localized resource.
            return type switch
            {
                TrainingNavigationType.CPR => AppResources.CPR,
                TrainingNavigationType.HPCPR => AppResources.HPCPR,
                TrainingNavigationType.ChokingBaby => AppResources.TrainingView_Choking_Infant,
                TrainingNavigationType.CPRGame => AppResources.ManikinView_Training_CPRGame,
                TrainingNavigationType.Aed => "AED Trainer",
                _ => string.Empty,
            };
        }

        /// <summary>
        /// Each path names an embedded SVG under the Forms Resources namespace. Unlisted types give
        /// an empty string.
        /// </summary>
        private string GetImageSource(TrainingNavigationType type)
        {
            return type switch
            {
                TrainingNavigationType.Aed => "resource://SkillReporter.Forms.Resources.aed_only.svg",
                TrainingNavigationType.CPR => "resource://SkillReporter.Forms.Resources.cpr.svg",
                TrainingNavigationType.HPCPR => "resource://SkillReporter.Forms.Resources.hpcpr.svg",
                TrainingNavigationType.ChokingBaby => "resource://SkillReporter.Forms.Resources.choking_infant.svg",
                TrainingNavigationType.CPRGame => "resource://SkillReporter.Forms.Resources.cpr_game.svg",
                _ => string.Empty,
            };
        }

        /// <summary>
        /// The command runs only after both animation phases finish: 100 ms for the first, then 220
        /// ms for the slowest part of the second, so about 320 ms after the tap.
        /// </summary>
        private async void OnTapGestureRecognizerOnTapped(object sender, EventArgs e)
        {
            // In phase one, over 100 ms, the tile grows to 105% and fades to half opacity while
            // the inner container fades out completely.
            var scale = this.ScaleTo(1.05, 100);
            var fade = this.FadeTo(0.5, 100);
            var fade2 = MainContainer.FadeTo(0, 100);
            await Task.WhenAll(scale, fade, fade2);

            // Phase two restores scale and opacity. The container fades back over 220 ms, so it
            // reappears after the tile is already whole.
            var scale2 = this.ScaleTo(1, 100);
            var fade4 = this.FadeTo(1, 100);
            var fade3 = MainContainer.FadeTo(1, 220);
            await Task.WhenAll(scale2, fade4, fade3);

            // The null check lets a tile with no command still animate without throwing. The
            // command gets a null parameter.
            Command?.Execute(null);
        }
    }
}
