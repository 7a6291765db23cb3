using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Zalrevel.LifeDesign.XamarinQcpr.Components.Common;

namespace Zalrevel.LifeDesign.XamarinQcpr.Components.VentilationBarStack.View
{
    /// <summary>
    /// One bar per ventilation: the current one follows the volume; when a ventilation completes its
    /// bar stays, green within the limits, orange outside them. Little manikins give only each
    /// ventilation's peak volume (OnVentilationCompleteEventForLittles; 0 when reset).
    /// </summary>
    public class VentilationStackView : ContentView
    {
        /// <summary>
        /// Limits has no change handler, so bars already drawn keep their colour and height when it
        /// changes.
        /// </summary>
        public static readonly BindableProperty LimitsProperty = BindableProperty.Create(nameof(Limits), typeof(Limits), typeof(VentilationStackView), null);
        public static readonly BindableProperty VentilationValueProperty = BindableProperty.Create(nameof(VentilationValue), typeof(double), typeof(VentilationStackView), 0d, propertyChanged: (b, o, n) => ((VentilationStackView)b).ShowCurrent((double)n));
        /// <summary>
        /// Bindable properties skip propertyChanged when the value is unchanged, so the bound value
        /// must return to false between ventilations for each one to add a bar.
        /// </summary>
        public static readonly BindableProperty VentilationCompleteProperty = BindableProperty.Create(nameof(VentilationComplete), typeof(bool), typeof(VentilationStackView), false, propertyChanged: (b, o, n) => { if ((bool)n) ((VentilationStackView)b).AddBar(((VentilationStackView)b).VentilationValue); });
        /// <summary>
        /// A 0 (the reset value) adds nothing. Two consecutive equal peaks add only one bar unless
        /// a reset to 0 comes between them.
        /// </summary>
        public static readonly BindableProperty OnVentilationCompleteEventForLittlesProperty = BindableProperty.Create(nameof(OnVentilationCompleteEventForLittles), typeof(double), typeof(VentilationStackView), 0d, propertyChanged: (b, o, n) => { if ((double)n > 0) ((VentilationStackView)b).AddBar((double)n); });

        /// <summary>
        /// The live bar is always the last child; completed bars sit before it.
        /// </summary>
        private readonly StackLayout bars = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 4 };
        private readonly VentilationBar current = new VentilationBar();

        public VentilationStackView()
        {
            bars.Children.Add(current);
            Content = bars;
        }

        public Limits Limits { get => (Limits)GetValue(LimitsProperty); set => SetValue(LimitsProperty, value); }
        public double VentilationValue { get => (double)GetValue(VentilationValueProperty); set => SetValue(VentilationValueProperty, value); }
        public bool VentilationComplete { get => (bool)GetValue(VentilationCompleteProperty); set => SetValue(VentilationCompleteProperty, value); }
        public double OnVentilationCompleteEventForLittles { get => (double)GetValue(OnVentilationCompleteEventForLittlesProperty); set => SetValue(OnVentilationCompleteEventForLittlesProperty, value); }

        /// <summary>The completed ventilations, oldest first.</summary>
        public IEnumerable<VentilationBar> GetBars() => bars.Children.OfType<VentilationBar>().Where(bar => bar != current).ToList();

        public void Reset()
        {
            // GetBars returns a copied list, so removing children inside this loop leaves the
            // iteration intact.
            foreach (var bar in GetBars())
            {
                bars.Children.Remove(bar);
            }
            ShowCurrent(0);
        }

        /// <summary>
        /// Only each bar's Value is taken; colour and height are recomputed against this view's
        /// Limits.
        /// </summary>
        public void Replace(IEnumerable<VentilationBar> completed)
        {
            Reset();
            foreach (var bar in completed)
            {
                AddBar(bar.Value);
            }
        }

        /// <summary>
        /// Copies the other view's completed ventilations; its live bar is not copied.
        /// </summary>
        public void Update(VentilationStackView other) => Replace(other.GetBars());

        private void ShowCurrent(double volume) => current.Show(volume, Limits, Color.Gray);

        private void AddBar(double volume)
        {
            var bar = new VentilationBar();
            bar.Show(volume, Limits, Limits != null && volume >= Limits.LowerLimit && volume <= Limits.UpperLimit ? Color.Green : Color.Orange);
            // Inserting before the last child keeps the live bar at the end.
            bars.Children.Insert(bars.Children.Count - 1, bar);
            ShowCurrent(0);
        }
    }

    public class VentilationBar : BoxView
    {
        public double Value { get; private set; }

        internal void Show(double volume, Limits limits, Color color)
        {
            // With no usable MaxLimit the scale is 1000. Height is in fixed units of 100, not the
            // view's height: a volume of 500 gives 50, and volumes above the maximum give 100.
            var max = limits?.MaxLimit > 0 ? limits.MaxLimit : 1000;
            Value = volume;
            Color = color;
            WidthRequest = 12;
            VerticalOptions = LayoutOptions.End;
            HeightRequest = System.Math.Min(volume, max) / max * 100;
        }
    }
}
