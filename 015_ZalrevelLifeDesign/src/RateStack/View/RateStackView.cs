using Xamarin.Forms;
using Zalrevel.LifeDesign.XamarinQcpr.Components.Common;

namespace Zalrevel.LifeDesign.XamarinQcpr.Components.RateStack.View
{
    /// <summary>
    /// A rate gauge: a needle moving over the scale (0 to the limits' maximum) in AnimationTime ms,
    /// green inside the limits, orange outside, gray while inactive.
    /// </summary>
    public class RateStackView : ContentView
    {
        public static readonly BindableProperty AnimationTimeProperty = BindableProperty.Create(nameof(AnimationTime), typeof(uint), typeof(RateStackView), 250u);
        /// <summary>
        /// Changes to Inactivity, limits or value move the needle; a new AnimationTime applies only
        /// from the next move.
        /// </summary>
        public static readonly BindableProperty InactivityProperty = BindableProperty.Create(nameof(Inactivity), typeof(bool), typeof(RateStackView), false, propertyChanged: (b, o, n) => ((RateStackView)b).MoveNeedle());
        public static readonly BindableProperty RateLimitsProperty = BindableProperty.Create(nameof(RateLimits), typeof(Limits), typeof(RateStackView), null, propertyChanged: (b, o, n) => ((RateStackView)b).MoveNeedle());
        public static readonly BindableProperty RateValueProperty = BindableProperty.Create(nameof(RateValue), typeof(double), typeof(RateStackView), 0d, propertyChanged: (b, o, n) => ((RateStackView)b).MoveNeedle());

        private readonly BoxView needle = new BoxView { WidthRequest = 4, HorizontalOptions = LayoutOptions.Start, Color = Color.Gray };

        public RateStackView()
        {
            Content = needle;
        }

        public uint AnimationTime { get => (uint)GetValue(AnimationTimeProperty); set => SetValue(AnimationTimeProperty, value); }
        public bool Inactivity { get => (bool)GetValue(InactivityProperty); set => SetValue(InactivityProperty, value); }
        public Limits RateLimits { get => (Limits)GetValue(RateLimitsProperty); set => SetValue(RateLimitsProperty, value); }
        public double RateValue { get => (double)GetValue(RateValueProperty); set => SetValue(RateValueProperty, value); }

        private void MoveNeedle()
        {
            var limits = RateLimits;
            // 160 is the scale maximum when limits are missing or MaxLimit ≤ 0.
            var max = limits?.MaxLimit > 0 ? limits.MaxLimit : 160;
            // Both ends are inclusive. Without limits the needle is orange unless inactive.
            var inRange = limits != null && RateValue >= limits.LowerLimit && RateValue <= limits.UpperLimit;
            needle.Color = Inactivity ? Color.Gray : inRange ? Color.Green : Color.Orange;
            // With rate 80, maximum 160 and Width 204, the needle moves to 0.5 × (204 − 4) = 100.
            // Before layout Width is negative, so Max keeps the offset at 0; rates above the
            // maximum stop at the right edge.
            needle.TranslateTo(System.Math.Min(RateValue, max) / max * System.Math.Max(Width - needle.WidthRequest, 0), 0, AnimationTime);
        }
    }
}
