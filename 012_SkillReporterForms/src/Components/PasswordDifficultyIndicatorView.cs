using System;
using SkillReporter.Core.Infrastructure.Helpers;
using Xamarin.Forms;

namespace SkillReporter.Forms.Components
{
    /// <summary>
    /// Password strength: four bars, as many filled as the quality level (an enum counted from
    /// 0), green when the password is good enough and orange otherwise, above the validation
    /// message.
    /// </summary>
    public class PasswordDifficultyIndicatorView : ContentView
    {
        private const int BarCount = 4;

        /// <summary>
        /// Typed object so any enum can be bound. UpdateBars turns it into a number with
        /// Convert.ToInt32.
        /// </summary>
        public static readonly BindableProperty QualityLevelProperty = BindableProperty.Create(nameof(QualityLevel), typeof(object), typeof(PasswordDifficultyIndicatorView), null, propertyChanged: (b, o, n) => ((PasswordDifficultyIndicatorView)b).UpdateBars());
        public static readonly BindableProperty IsGoodQualityProperty = BindableProperty.Create(nameof(IsGoodQuality), typeof(bool), typeof(PasswordDifficultyIndicatorView), false, propertyChanged: (b, o, n) => ((PasswordDifficultyIndicatorView)b).UpdateBars());
        public static readonly BindableProperty ValidationMessageProperty = BindableProperty.Create(nameof(ValidationMessage), typeof(string), typeof(PasswordDifficultyIndicatorView));

        private readonly Grid bars = new Grid { ColumnSpacing = 4, HeightRequest = 4 };

        public PasswordDifficultyIndicatorView()
        {
            for (var i = 0; i < BarCount; i++)
            {
                bars.ColumnDefinitions.Add(new ColumnDefinition());
                // Children are added in column order, and UpdateBars relies on that through
                // Children[i].
                bars.Children.Add(new BoxView { CornerRadius = 2 }, i, 0);
            }

            var message = new Label { FontSize = 12 };
            message.SetBinding(Label.TextProperty, new Binding(nameof(ValidationMessage), source: this));

            Content = new StackLayout { Spacing = 4, Children = { bars, message } };
            // Paints all four bars grey at start, since the callbacks do not fire for the default
            // values.
            UpdateBars();
        }

        public object QualityLevel { get => GetValue(QualityLevelProperty); set => SetValue(QualityLevelProperty, value); }
        public bool IsGoodQuality { get => (bool)GetValue(IsGoodQualityProperty); set => SetValue(IsGoodQualityProperty, value); }
        public string ValidationMessage { get => (string)GetValue(ValidationMessageProperty); set => SetValue(ValidationMessageProperty, value); }

        private void UpdateBars()
        {
            // Level 2 fills bars 0 and 1. A level of 6 is capped at 4. Null or a negative level
            // fills none.
            var filled = QualityLevel == null ? 0 : Math.Min(BarCount, Convert.ToInt32(QualityLevel));
            var color = StyleHelper.GetColor(IsGoodQuality ? "Green" : "Orange");
            for (var i = 0; i < BarCount; i++)
            {
                ((BoxView)bars.Children[i]).Color = i < filled ? color : StyleHelper.GetColor("Light2Gray");
            }
        }
    }
}
