/*
 * A reusable switch row whose title, description, on and off texts, visibility flags and command
 * are all bindable properties, so a page can set them in XAML or through bindings. When the switch
 * toggles, OnSwitchToggled first refreshes the left label and then passes the new state to Command
 * if the command accepts it. The left label is only rewritten by code while
 * AutoChangeLeftLabelText is true. It is refreshed when that flag changes and on each toggle,
 * using the IsToggled, OnText and OffText values of that moment.
 */
using System.Windows.Input;
using SkillReporter.Core.Presentation.Localization;
using AppResources = SkillReporter.Core.Presentation.Localization.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SkillReporter.Forms.Components
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TitleSwitchView : ContentView
    {
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(TitleSwitchView), default(string));
        public static readonly BindableProperty DescriptionProperty = BindableProperty.Create(nameof(Description), typeof(string), typeof(TitleSwitchView), default(string));
        /// <summary>
        /// The TwoWay default lets a plain binding on IsToggled write the switch state back to its
        /// source without the caller asking for Mode=TwoWay.
        /// </summary>
        public static readonly BindableProperty IsToggledProperty = BindableProperty.Create(nameof(IsToggled), typeof(bool), typeof(TitleSwitchView), null, defaultBindingMode: BindingMode.TwoWay);
        public static readonly BindableProperty IsEnabledWithTapProperty = BindableProperty.Create(nameof(IsEnabledWithTap), typeof(bool), typeof(TitleSwitchView), true);
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(TitleSwitchView), default(ICommand), BindingMode.TwoWay);
        /// <summary>
        /// These defaults are read from the localized resources once, when the type is initialized.
        /// A later culture change does not alter them unless OnText or OffText is set explicitly.
        /// </summary>
        public static readonly BindableProperty OnTextProperty = BindableProperty.Create(nameof(OnText), typeof(string), typeof(TitleSwitchView), AppResources.On);
        public static readonly BindableProperty OffTextProperty = BindableProperty.Create(nameof(OffText), typeof(string), typeof(TitleSwitchView), AppResources.Off);
        public static readonly BindableProperty DescriptionLineBreakModeProperty = BindableProperty.Create(nameof(DescriptionLineBreakMode), typeof(LineBreakMode), typeof(TitleSwitchView), LineBreakMode.WordWrap);
        public static readonly BindableProperty IsOnVisibleProperty = BindableProperty.Create(nameof(IsOnVisible), typeof(bool), typeof(TitleSwitchView), true);
        public static readonly BindableProperty IsOffVisibleProperty = BindableProperty.Create(nameof(IsOffVisible), typeof(bool), typeof(TitleSwitchView), true);
        /// <summary>
        /// Bindable properties raise propertyChanged only when the value really changes. Setting
        /// the flag to false while it is already false therefore never calls UpdateLeftLabel.
        /// </summary>
        public static readonly BindableProperty AutoChangeLeftLabelTextProperty = BindableProperty.Create(nameof(AutoChangeLeftLabelText), typeof(bool), typeof(TitleSwitchView), false, propertyChanged: OnAutoChangeLeftLabelTextProperty);
        public static readonly BindableProperty IsSeparatorVisibleProperty = BindableProperty.Create(nameof(IsSeparatorVisible), typeof(bool), typeof(TitleSwitchView), true);

        public TitleSwitchView()
        {
            // Builds the XAML tree and assigns named elements such as LeftLabel. It must run
            // before any code path reaches UpdateLeftLabel.
            InitializeComponent();
        }

        public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
        public string Description { get => (string)GetValue(DescriptionProperty); set => SetValue(DescriptionProperty, value); }
        public bool IsToggled { get => (bool)GetValue(IsToggledProperty); set => SetValue(IsToggledProperty, value); }
        public bool IsEnabledWithTap { get => (bool)GetValue(IsEnabledWithTapProperty); set => SetValue(IsEnabledWithTapProperty, value); }
        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public string OnText { get => (string)GetValue(OnTextProperty); set => SetValue(OnTextProperty, value); }
        public string OffText { get => (string)GetValue(OffTextProperty); set => SetValue(OffTextProperty, value); }
        public LineBreakMode DescriptionLineBreakMode { get => (LineBreakMode)GetValue(DescriptionLineBreakModeProperty); set => SetValue(DescriptionLineBreakModeProperty, value); }
        public bool IsOnVisible { get => (bool)GetValue(IsOnVisibleProperty); set => SetValue(IsOnVisibleProperty, value); }
        public bool IsOffVisible { get => (bool)GetValue(IsOffVisibleProperty); set => SetValue(IsOffVisibleProperty, value); }
        public bool AutoChangeLeftLabelText { get => (bool)GetValue(AutoChangeLeftLabelTextProperty); set => SetValue(AutoChangeLeftLabelTextProperty, value); }
        public bool IsSeparatorVisible { get => (bool)GetValue(IsSeparatorVisibleProperty); set => SetValue(IsSeparatorVisibleProperty, value); }

        /// <summary>
        /// With AutoChangeLeftLabelText the left label names the current state (OnText or OffText)
        /// instead of always showing OffText.
        /// </summary>
        private static void OnAutoChangeLeftLabelTextProperty(BindableObject bindable, object oldValue, object newValue)
            => ((TitleSwitchView)bindable).UpdateLeftLabel();

        /// <summary>
        /// With the flag off the method does nothing, so the label keeps whatever text the XAML
        /// gave it. For example, with OnText "Yes" and IsToggled true the label shows "Yes", and
        /// with IsToggled false it shows OffText.
        /// </summary>
        private void UpdateLeftLabel()
        {
            if (AutoChangeLeftLabelText)
            {
                LeftLabel.Text = IsToggled ? OnText : OffText;
            }
        }

        /// <summary>
        /// e.Value carries the switch's new state, but UpdateLeftLabel reads this view's IsToggled
        /// property instead.
        /// </summary>
        private void OnSwitchToggled(object sender, ToggledEventArgs e)
        {
            UpdateLeftLabel();
            // Comparing with true makes a null Command a silent no-op. CanExecute gets the new
            // bool, so a command can reject one state, and Execute receives the same value.
            if (Command?.CanExecute(e.Value) == true)
            {
                Command.Execute(e.Value);
            }
        }
    }
}
