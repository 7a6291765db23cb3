using System.Windows.Input;
using SkillReporter.Core.Infrastructure.Helpers;
using Xamarin.Forms;
using Zalrevel.LifeDesign.XamarinQcpr.Components.Common;
using AppResources = SkillReporter.Core.Presentation.Localization.Resources;

namespace SkillReporter.Forms.Components.StatisticControls.Session
{
    /// <summary>
    /// The compression card of a session result: score, total compressions, depth and release
    /// bars, rate, and correct hand position (or an info icon running InfoCommand when the
    /// manikin had no hand-position feedback), or "no data" while IsDataAvailable is false.
    /// </summary>
    public class StatisticCompressionView : ContentView
    {
        /// <summary>
        /// Bindings in the constructor use this view as their source, so the inner views follow
        /// these properties and not the BindingContext.
        /// </summary>
        public static readonly BindableProperty ScoreProperty = BindableProperty.Create(nameof(Score), typeof(int), typeof(StatisticCompressionView), 0);
        public static readonly BindableProperty TotalCompressionsProperty = BindableProperty.Create(nameof(TotalCompressions), typeof(int), typeof(StatisticCompressionView), 0);
        public static readonly BindableProperty CompressionRateProperty = BindableProperty.Create(nameof(CompressionRate), typeof(int), typeof(StatisticCompressionView), 0);
        public static readonly BindableProperty RateLimitsProperty = BindableProperty.Create(nameof(RateLimits), typeof(Limits), typeof(StatisticCompressionView));
        /// <summary>
        /// The default is written 0f because a BindableProperty default must match the declared
        /// type; an int 0 would fail when the property is created.
        /// </summary>
        public static readonly BindableProperty CompressionMeanDepthProperty = BindableProperty.Create(nameof(CompressionMeanDepth), typeof(float), typeof(StatisticCompressionView), 0f);
        public static readonly BindableProperty CompressionGoodDepthProperty = BindableProperty.Create(nameof(CompressionGoodDepth), typeof(int), typeof(StatisticCompressionView), 0);
        public static readonly BindableProperty CompressionGoodReleaseProperty = BindableProperty.Create(nameof(CompressionGoodRelease), typeof(int), typeof(StatisticCompressionView), 0);
        public static readonly BindableProperty MeanDepthBarVisibleProperty = BindableProperty.Create(nameof(MeanDepthBarVisible), typeof(bool), typeof(StatisticCompressionView), true);
        public static readonly BindableProperty HandPositionGoodPercentProperty = BindableProperty.Create(nameof(HandPositionGoodPercent), typeof(int), typeof(StatisticCompressionView), 0);
        /// <summary>
        /// Defaults to true, so the info icon stays hidden until a caller reports that
        /// hand-position feedback is off.
        /// </summary>
        public static readonly BindableProperty IsHandPositionEnableProperty = BindableProperty.Create(nameof(IsHandPositionEnable), typeof(bool), typeof(StatisticCompressionView), true);
        public static readonly BindableProperty IsHandPositionVisibleProperty = BindableProperty.Create(nameof(IsHandPositionVisible), typeof(bool), typeof(StatisticCompressionView), true);
        /// <summary>
        /// Defaults to true, so the card shows its figures until the caller says there is no data.
        /// </summary>
        public static readonly BindableProperty IsDataAvailableProperty = BindableProperty.Create(nameof(IsDataAvailable), typeof(bool), typeof(StatisticCompressionView), true);
        public static readonly BindableProperty InfoCommandProperty = BindableProperty.Create(nameof(InfoCommand), typeof(ICommand), typeof(StatisticCompressionView));

        public StatisticCompressionView()
        {
            var score = new Label { Style = StyleHelper.GetStyle("BoldBodyFontStyle"), TextColor = StyleHelper.GetColor("DarkGray") };
            // The source is this view, so the label follows Score even when the card sits in an
            // unrelated BindingContext.
            score.SetBinding(Label.TextProperty, new Binding(nameof(Score), source: this));

            var total = new Label { HorizontalOptions = LayoutOptions.Center };
            // The translated text becomes part of the format string, so braces in it would be read
            // as format items. With 120 the label reads "120   " and then the text.
            total.SetBinding(Label.TextProperty, new Binding(nameof(TotalCompressions), source: this, stringFormat: "{0}   " + AppResources.ResultDetailsView_Total_Compressions));

            var depth = new CompressionSummaryStatisticView { HorizontalOptions = LayoutOptions.Center };
            depth.SetBinding(CompressionSummaryStatisticView.CompressionMeanDepthProperty, new Binding(nameof(CompressionMeanDepth), source: this));
            depth.SetBinding(CompressionSummaryStatisticView.CompressionGoodDepthProperty, new Binding(nameof(CompressionGoodDepth), source: this));
            depth.SetBinding(CompressionSummaryStatisticView.CompressionGoodReleaseProperty, new Binding(nameof(CompressionGoodRelease), source: this));
            depth.SetBinding(CompressionSummaryStatisticView.MeanDepthBarVisibleProperty, new Binding(nameof(MeanDepthBarVisible), source: this));

            var rate = new CompressionRateStatisticView { HorizontalOptions = LayoutOptions.Center };
            rate.SetBinding(CompressionRateStatisticView.CompressionRateProperty, new Binding(nameof(CompressionRate), source: this));
            rate.SetBinding(CompressionRateStatisticView.RateLimitsProperty, new Binding(nameof(RateLimits), source: this));

            // Title is assigned once here, so a language change after the view is built does not
            // reach it.
            var handPosition = new ImageStatisticView { Source = "resource://SkillReporter.Forms.Resources.hand_position.svg", Title = AppResources.ResultDetailsView_Correct_Hand_Position };
            // A value of 85 shows as "85%".
            handPosition.SetBinding(ImageStatisticView.ValueProperty, new Binding(nameof(HandPositionGoodPercent), source: this, stringFormat: "{0}%"));
            // This hides the whole row, info icon included, apart from the IsHandPositionEnable
            // switch.
            handPosition.SetBinding(IsVisibleProperty, new Binding(nameof(IsHandPositionVisible), source: this));
            handPosition.SetBinding(ImageStatisticView.InfoCommandProperty, new Binding(nameof(InfoCommand), source: this));
            // The flag is inverted: the info icon that runs InfoCommand appears only while
            // IsHandPositionEnable is false.
            handPosition.SetBinding(ImageStatisticView.IsInfoVisibleProperty, new Binding(nameof(IsHandPositionEnable), source: this, converter: new NotConverter()));

            // Children stack top to bottom in the order listed; a hidden hand-position row takes
            // no space.
            var card = new BorderView
            {
                ImageSource = "resource://SkillReporter.Forms.Resources.heart_chest_compression_green.svg",
                Title = AppResources.Compressions,
                BorderColor = StyleHelper.GetColor("DarkNeutrals"),
                TopRightContainer = score,
                MainContent = new StackLayout { Spacing = 12, Children = { total, depth, rate, handPosition } }
            };

            // The property is passed by nameof, so renaming IsDataAvailable keeps the cover bound
            // to it.
            Content = StatisticCards.WithNoDataCover(card, this, nameof(IsDataAvailable));
        }

        public int Score { get => (int)GetValue(ScoreProperty); set => SetValue(ScoreProperty, value); }
        public int TotalCompressions { get => (int)GetValue(TotalCompressionsProperty); set => SetValue(TotalCompressionsProperty, value); }
        public int CompressionRate { get => (int)GetValue(CompressionRateProperty); set => SetValue(CompressionRateProperty, value); }
        public Limits RateLimits { get => (Limits)GetValue(RateLimitsProperty); set => SetValue(RateLimitsProperty, value); }
        public float CompressionMeanDepth { get => (float)GetValue(CompressionMeanDepthProperty); set => SetValue(CompressionMeanDepthProperty, value); }
        public int CompressionGoodDepth { get => (int)GetValue(CompressionGoodDepthProperty); set => SetValue(CompressionGoodDepthProperty, value); }
        public int CompressionGoodRelease { get => (int)GetValue(CompressionGoodReleaseProperty); set => SetValue(CompressionGoodReleaseProperty, value); }
        public bool MeanDepthBarVisible { get => (bool)GetValue(MeanDepthBarVisibleProperty); set => SetValue(MeanDepthBarVisibleProperty, value); }
        public int HandPositionGoodPercent { get => (int)GetValue(HandPositionGoodPercentProperty); set => SetValue(HandPositionGoodPercentProperty, value); }
        public bool IsHandPositionEnable { get => (bool)GetValue(IsHandPositionEnableProperty); set => SetValue(IsHandPositionEnableProperty, value); }
        public bool IsHandPositionVisible { get => (bool)GetValue(IsHandPositionVisibleProperty); set => SetValue(IsHandPositionVisibleProperty, value); }
        public bool IsDataAvailable { get => (bool)GetValue(IsDataAvailableProperty); set => SetValue(IsDataAvailableProperty, value); }
        public ICommand InfoCommand { get => (ICommand)GetValue(InfoCommandProperty); set => SetValue(InfoCommandProperty, value); }
    }
}
