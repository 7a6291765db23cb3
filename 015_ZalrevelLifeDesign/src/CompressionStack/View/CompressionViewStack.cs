using Xamarin.Forms;
using Zalrevel.LifeDesign.XamarinQcpr.Components.Common;
using Zalrevel.LifeDesign.XamarinQcpr.Components.CompressionStack.Abstractions;

namespace Zalrevel.LifeDesign.XamarinQcpr.Components.CompressionStack.View
{
    /// <summary>
    /// A vertical bar that follows the compression depth and, once a compression completes, keeps its
    /// depth in green (within the limits), orange (outside them) or gray (while inactive).
    /// </summary>
    public class CompressionViewStack : ContentView
    {
        /// <summary>
        /// Every depth change redraws the bar in gray, replacing the colour of the last completed
        /// compression.
        /// </summary>
        public static readonly BindableProperty CompressionValueProperty = BindableProperty.Create(nameof(CompressionValue), typeof(double), typeof(CompressionViewStack), 0d, propertyChanged: (b, o, n) => ((CompressionViewStack)b).ShowDepth((double)n, Color.Gray));
        /// <summary>
        /// A null completion, or no Limits, leaves the bar as it is.
        /// </summary>
        public static readonly BindableProperty CompressionCompleteProperty = BindableProperty.Create(nameof(CompressionComplete), typeof(CompressionComplete), typeof(CompressionViewStack), null, propertyChanged: (b, o, n) => ((CompressionViewStack)b).OnCompressionComplete((CompressionComplete)n));
        public static readonly BindableProperty FeedbackProperty = BindableProperty.Create(nameof(Feedback), typeof(IFeedback), typeof(CompressionViewStack), null);
        /// <summary>
        /// Inactivity only dims the bar to 0.4 opacity; it does not change the colour.
        /// </summary>
        public static readonly BindableProperty InactivityProperty = BindableProperty.Create(nameof(Inactivity), typeof(bool), typeof(CompressionViewStack), false, propertyChanged: (b, o, n) => ((CompressionViewStack)b).bar.Opacity = (bool)n ? 0.4 : 1);
        /// <summary>
        /// True by default. When false, depths above UpperLimit still count as good.
        /// </summary>
        public static readonly BindableProperty EnableTooDeepProperty = BindableProperty.Create(nameof(EnableTooDeep), typeof(bool), typeof(CompressionViewStack), true);
        public static readonly BindableProperty LimitsProperty = BindableProperty.Create(nameof(Limits), typeof(Limits), typeof(CompressionViewStack), null);

        private readonly BoxView bar = new BoxView { VerticalOptions = LayoutOptions.Start, HeightRequest = 0, Color = Color.Gray };

        public CompressionViewStack()
        {
            // Also serves as the height to scale against before layout gives a real Height.
            MinimumHeightRequest = 100;
            Content = bar;
        }

        public double CompressionValue { get => (double)GetValue(CompressionValueProperty); set => SetValue(CompressionValueProperty, value); }
        public CompressionComplete CompressionComplete { get => (CompressionComplete)GetValue(CompressionCompleteProperty); set => SetValue(CompressionCompleteProperty, value); }
        public IFeedback Feedback { get => (IFeedback)GetValue(FeedbackProperty); set => SetValue(FeedbackProperty, value); }
        public bool Inactivity { get => (bool)GetValue(InactivityProperty); set => SetValue(InactivityProperty, value); }
        public bool EnableTooDeep { get => (bool)GetValue(EnableTooDeepProperty); set => SetValue(EnableTooDeepProperty, value); }
        public Limits Limits { get => (Limits)GetValue(LimitsProperty); set => SetValue(LimitsProperty, value); }

        public void HideAll() => ShowDepth(0, Color.Gray);

        private void OnCompressionComplete(CompressionComplete complete)
        {
            if (complete == null || Limits == null)
            {
                return;
            }

            var depth = complete.MaxCompressionDepth;
            var tooDeep = EnableTooDeep && depth > Limits.UpperLimit;
            // Good needs depth at or above LowerLimit, not too deep, and a complete release. With
            // limits 50–60, a depth of 55 is green; 65 is green only when EnableTooDeep is false.
            var good = depth >= Limits.LowerLimit && !tooDeep && !complete.IncompleteRelease;
            ShowDepth(depth, good ? Color.Green : Color.Orange);
        }

        private void ShowDepth(double depth, Color color)
        {
            // A null Limits makes the lifted comparison false, so 70 is used, as it is for
            // MaxLimit ≤ 0. With Height 200, a depth of 35 gives 35 / 70 × 200 = 100; depths
            // beyond the maximum fill the full height.
            var max = Limits?.MaxLimit > 0 ? Limits.MaxLimit : 70;
            bar.Color = color;
            bar.HeightRequest = System.Math.Min(depth, max) / max * (Height > 0 ? Height : MinimumHeightRequest);
        }
    }
}
