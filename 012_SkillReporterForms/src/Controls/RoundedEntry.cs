using System.Windows.Input;
using Xamarin.Forms;

namespace SkillReporter.Forms.Controls
{
    /// <summary>
    /// An entry with a rounded border (drawn by the platform renderer) that turns WarningBorderColor
    /// while IsWarning is set and runs ClickKeyEntryCommand when the return key is pressed.
    /// </summary>
    public class RoundedEntry : Entry
    {
        public static readonly BindableProperty BorderColorProperty = BindableProperty.Create(nameof(BorderColor), typeof(Color), typeof(RoundedEntry), Color.FromHex("#CCCCCC"));

        /// <summary>
        /// Both warning properties share the change handler, so a change to either re-announces
        /// BorderColor.
        /// </summary>
        public static readonly BindableProperty WarningBorderColorProperty = BindableProperty.Create(nameof(WarningBorderColor), typeof(Color), typeof(RoundedEntry), Color.FromHex("#DC3449"), propertyChanged: OnWarningChanged);

        public static readonly BindableProperty IsWarningProperty = BindableProperty.Create(nameof(IsWarning), typeof(bool), typeof(RoundedEntry), false, propertyChanged: OnWarningChanged);

        public static readonly BindableProperty BorderRadiusProperty = BindableProperty.Create(nameof(BorderRadius), typeof(double), typeof(RoundedEntry), 0d);

        public static readonly BindableProperty BorderWidthProperty = BindableProperty.Create(nameof(BorderWidth), typeof(double), typeof(RoundedEntry), 1d);

        public static readonly BindableProperty PaddingProperty = BindableProperty.Create(nameof(Padding), typeof(Thickness), typeof(RoundedEntry), new Thickness(8, 0));

        public static readonly BindableProperty ClickKeyEntryCommandProperty = BindableProperty.Create(nameof(ClickKeyEntryCommand), typeof(ICommand), typeof(RoundedEntry));

        /// <summary>
        /// Only stored here; any effect comes from whoever reads it.
        /// </summary>
        public static readonly BindableProperty IsAllSelectedProperty = BindableProperty.Create(nameof(IsAllSelected), typeof(bool), typeof(RoundedEntry), false);

        public static readonly BindableProperty PlaceholderFontFamilyProperty = BindableProperty.Create(nameof(PlaceholderFontFamily), typeof(string), typeof(RoundedEntry));

        public RoundedEntry()
        {
            // Completed fires when the return key is pressed.
            Completed += (sender, e) =>
            {
                // A null command, or one whose CanExecute is false, leaves the return key doing
                // nothing. The parameter is always null.
                if (ClickKeyEntryCommand?.CanExecute(null) == true)
                {
                    ClickKeyEntryCommand.Execute(null);
                }
            };
        }

        /// <summary>
        /// While IsWarning is set the border shows WarningBorderColor; the set colour comes back
        /// when it is cleared.
        /// </summary>
        public Color BorderColor
        {
            // Only this getter applies the warning. Reading BorderColorProperty through GetValue
            // still gives the set colour.
            get => IsWarning ? WarningBorderColor : (Color)GetValue(BorderColorProperty);
            set => SetValue(BorderColorProperty, value);
        }

        public Color WarningBorderColor
        {
            get => (Color)GetValue(WarningBorderColorProperty);
            set => SetValue(WarningBorderColorProperty, value);
        }

        public bool IsWarning
        {
            get => (bool)GetValue(IsWarningProperty);
            set => SetValue(IsWarningProperty, value);
        }

        public double BorderRadius
        {
            get => (double)GetValue(BorderRadiusProperty);
            set => SetValue(BorderRadiusProperty, value);
        }

        public double BorderWidth
        {
            get => (double)GetValue(BorderWidthProperty);
            set => SetValue(BorderWidthProperty, value);
        }

        public Thickness Padding
        {
            get => (Thickness)GetValue(PaddingProperty);
            set => SetValue(PaddingProperty, value);
        }

        public ICommand ClickKeyEntryCommand
        {
            get => (ICommand)GetValue(ClickKeyEntryCommandProperty);
            set => SetValue(ClickKeyEntryCommandProperty, value);
        }

        public bool IsAllSelected
        {
            get => (bool)GetValue(IsAllSelectedProperty);
            set => SetValue(IsAllSelectedProperty, value);
        }

        public string PlaceholderFontFamily
        {
            get => (string)GetValue(PlaceholderFontFamilyProperty);
            set => SetValue(PlaceholderFontFamilyProperty, value);
        }

        // The renderer redraws the border when BorderColor is reported changed.
        private static void OnWarningChanged(BindableObject bindable, object oldValue, object newValue) => ((RoundedEntry)bindable).OnPropertyChanged(nameof(BorderColor));
    }
}
