/*
 * Wraps caller-supplied content in a selectable background whose look follows a boolean toggle.
 * Bindable properties carry the inner content, shadow offsets and padding for the XAML layout to
 * bind to. When IsToggled changes, OnStateChange moves two named XAML elements, BackgroundGrid and
 * ShadowFrame, to the "Highlighted" or "Normal" visual state. The state is not applied for the
 * default value, only on a change.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SkillReporter.Forms.Components
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectableBackgroundView : ContentView
    {
        public static readonly BindableProperty MainContentProperty = BindableProperty.Create(
            propertyName: nameof(MainContent),
            returnType: typeof(View),
            declaringType: typeof(SelectableBackgroundView),
            defaultValue: null,
            defaultBindingMode: BindingMode.OneWay);

        public View MainContent
        {
            get => (View)GetValue(MainContentProperty);
            set => SetValue(MainContentProperty, value);
        }
        
        /// <summary>
        /// Two-way by default, so a toggle set on the view also updates a bound source property,
        /// and every value change runs OnStateChange.
        /// </summary>
        public static readonly BindableProperty IsToggledProperty = BindableProperty.Create(
            propertyName: nameof(IsToggled),
            returnType: typeof(bool),
            declaringType: typeof(SelectableBackgroundView),
            defaultValue: false,
            propertyChanged: OnStateChange,
            defaultBindingMode: BindingMode.TwoWay);

        public bool IsToggled
        {
            get => (bool)GetValue(IsToggledProperty);
            set => SetValue(IsToggledProperty, value);
        }
        
        public static readonly BindableProperty ShadowOffsetYProperty = BindableProperty.Create(
            propertyName: nameof(ShadowOffsetY),
            returnType: typeof(double),
            declaringType: typeof(SelectableBackgroundView),
            defaultValue: Device.RuntimePlatform == "UWP" ? (double) 4 : (double) 2,
            defaultBindingMode: BindingMode.OneWay);
        
        public double ShadowOffsetY
        {
            get => (double)GetValue(ShadowOffsetYProperty);
            set => SetValue(ShadowOffsetYProperty, value);
        }
        
        public static readonly BindableProperty ShadowOffsetXProperty = BindableProperty.Create(
            propertyName: nameof(ShadowOffsetX),
            returnType: typeof(double),
            declaringType: typeof(SelectableBackgroundView),
            defaultValue: 0.0,
            defaultBindingMode: BindingMode.OneWay);
        
        public double ShadowOffsetX
        {
            get => (double)GetValue(ShadowOffsetXProperty);
            set => SetValue(ShadowOffsetXProperty, value);
        }
        
        public static readonly BindableProperty ContentPaddingProperty = BindableProperty.Create(
            propertyName: nameof(ContentPadding),
            returnType: typeof(Thickness),
            declaringType: typeof(SelectableBackgroundView),
            defaultValue: new Thickness(10),
            defaultBindingMode: BindingMode.OneWay);
        
        public Thickness ContentPadding
        {
            get => (Thickness)GetValue(ContentPaddingProperty);
            set => SetValue(ContentPaddingProperty, value);
        }

        public SelectableBackgroundView()
        {
            // Creates the named elements from XAML, including BackgroundGrid and ShadowFrame,
            // which OnStateChange needs.
            InitializeComponent();
        }

        private static void OnStateChange(BindableObject bindable, object oldValue, object newValue)
        {
            var view = (SelectableBackgroundView)bindable;
            // Only a boolean true gives "Highlighted"; false, or any non-boolean value, gives
            // "Normal".
            var visualState = (newValue is bool result && result ) ? "Highlighted" : "Normal";
            // Both elements get the same state name so the background and the shadow stay in step.
            VisualStateManager.GoToState(view.BackgroundGrid, visualState);
            VisualStateManager.GoToState(view.ShadowFrame, visualState);
        }
    }
}
