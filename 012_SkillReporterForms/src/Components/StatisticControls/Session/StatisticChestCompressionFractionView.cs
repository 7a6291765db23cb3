using System;
using SkillReporter.Core.Infrastructure.Helpers;
using Xamarin.Forms;
using AppResources = SkillReporter.Core.Presentation.Localization.Resources;

namespace SkillReporter.Forms.Components.StatisticControls.Session
{
    /// <summary>
    /// The chest-compression-fraction card of a session result: score, the fraction in percent
    /// and the session, compression, pause and longest-pause times.
    /// </summary>
    public class StatisticChestCompressionFractionView : ContentView
    {
        public static readonly BindableProperty ScoreProperty = BindableProperty.Create(nameof(Score), typeof(int), typeof(StatisticChestCompressionFractionView), 0);
        /// <summary>
        /// A whole number already scaled to percent: a fraction of 0.85 must arrive as 85, shown as
        /// "85%".
        /// </summary>
        public static readonly BindableProperty CompressionFractionPercentProperty = BindableProperty.Create(nameof(CompressionFractionPercent), typeof(int), typeof(StatisticChestCompressionFractionView), 0);
        public static readonly BindableProperty CompressionTimeProperty = BindableProperty.Create(nameof(CompressionTime), typeof(TimeSpan), typeof(StatisticChestCompressionFractionView), TimeSpan.Zero);
        public static readonly BindableProperty PauseTimeProperty = BindableProperty.Create(nameof(PauseTime), typeof(TimeSpan), typeof(StatisticChestCompressionFractionView), TimeSpan.Zero);
        public static readonly BindableProperty SessionTimeProperty = BindableProperty.Create(nameof(SessionTime), typeof(TimeSpan), typeof(StatisticChestCompressionFractionView), TimeSpan.Zero);
        public static readonly BindableProperty LongestPauseDurationProperty = BindableProperty.Create(nameof(LongestPauseDuration), typeof(TimeSpan), typeof(StatisticChestCompressionFractionView), TimeSpan.Zero);
        /// <summary>
        /// Defaults to true so the no-data cover stays hidden until a binding sets it to false.
        /// </summary>
        public static readonly BindableProperty IsDataAvailableProperty = BindableProperty.Create(nameof(IsDataAvailable), typeof(bool), typeof(StatisticChestCompressionFractionView), true);

        public StatisticChestCompressionFractionView()
        {
            var score = new Label { Style = StyleHelper.GetStyle("BoldBodyFontStyle"), TextColor = StyleHelper.GetColor("DarkGray") };
            // Score is an int and reaches the label as its plain number text through the binding.
            score.SetBinding(Label.TextProperty, new Binding(nameof(Score), source: this));

            var percent = new Label { HorizontalOptions = LayoutOptions.Center, FontSize = 20, FontAttributes = FontAttributes.Bold };
            percent.SetBinding(Label.TextProperty, new Binding(nameof(CompressionFractionPercent), source: this, stringFormat: "{0}%"));

            var times = new CompressionFractionStatisticView
            {
                AllTimeTitle = AppResources.ResultDetailsView_Session_Time,
                FirstParameterTitle = AppResources.ResultDetailsView_Compression_Time,
                SecondParameterTitle = AppResources.ResultDetailsView_Pause_Time,
                ThirdParameterTitle = AppResources.ResultDetailsView_Longest_Pause
            };
            // The shared time view's generic slots map here: all time is the session, then
            // compression, pause and longest pause, matching the titles set above.
            times.SetBinding(CompressionFractionStatisticView.AllTimeProperty, new Binding(nameof(SessionTime), source: this));
            times.SetBinding(CompressionFractionStatisticView.FirstParameterTimeProperty, new Binding(nameof(CompressionTime), source: this));
            times.SetBinding(CompressionFractionStatisticView.SecondParameterTimeProperty, new Binding(nameof(PauseTime), source: this));
            times.SetBinding(CompressionFractionStatisticView.ThirdParameterTimeProperty, new Binding(nameof(LongestPauseDuration), source: this));

            var card = new BorderView
            {
                ImageSource = "resource://SkillReporter.Forms.Resources.clock.svg",
                Title = AppResources.ResultDetailsView_Chest_Compression_Fraction,
                BorderColor = StyleHelper.GetColor("DarkNeutrals"),
                TopRightContainer = score,
                MainContent = new StackLayout { Spacing = 12, Children = { percent, times } }
            };

            // The cover binds to IsDataAvailable on this view by name, so the property and this
            // path must stay in step.
            Content = StatisticCards.WithNoDataCover(card, this, nameof(IsDataAvailable));
        }

        public int Score { get => (int)GetValue(ScoreProperty); set => SetValue(ScoreProperty, value); }
        public int CompressionFractionPercent { get => (int)GetValue(CompressionFractionPercentProperty); set => SetValue(CompressionFractionPercentProperty, value); }
        public TimeSpan CompressionTime { get => (TimeSpan)GetValue(CompressionTimeProperty); set => SetValue(CompressionTimeProperty, value); }
        public TimeSpan PauseTime { get => (TimeSpan)GetValue(PauseTimeProperty); set => SetValue(PauseTimeProperty, value); }
        public TimeSpan SessionTime { get => (TimeSpan)GetValue(SessionTimeProperty); set => SetValue(SessionTimeProperty, value); }
        public TimeSpan LongestPauseDuration { get => (TimeSpan)GetValue(LongestPauseDurationProperty); set => SetValue(LongestPauseDurationProperty, value); }
        public bool IsDataAvailable { get => (bool)GetValue(IsDataAvailableProperty); set => SetValue(IsDataAvailableProperty, value); }
    }
}
