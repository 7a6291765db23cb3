using Xamarin.Forms;

namespace SkillReporter.Forms.Controls
{
    /// <summary>
    /// A label that shows its text in DisabledTextColor while it is disabled and in the colour
    /// it was given (directly or by its style) while enabled.
    /// </summary>
    public class DisableColorLabel : Label
    {
        public static readonly BindableProperty DisabledTextColorProperty = BindableProperty.Create(nameof(DisabledTextColor), typeof(Color), typeof(DisableColorLabel), Color.FromHex("#B3B3B3"), propertyChanged: (b, o, n) => ((DisableColorLabel)b).UpdateTextColor());

        private Color enabledTextColor = Color.Default;

        public Color DisabledTextColor
        {
            get => (Color)GetValue(DisabledTextColorProperty);
            set => SetValue(DisabledTextColorProperty, value);
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            if (propertyName == IsEnabledProperty.PropertyName)
            {
                UpdateTextColor();
            }
            else if (propertyName == TextColorProperty.PropertyName && IsEnabled)
            {
                enabledTextColor = TextColor;
            }
        }

        private void UpdateTextColor() => TextColor = IsEnabled ? enabledTextColor : DisabledTextColor;
    }
}
