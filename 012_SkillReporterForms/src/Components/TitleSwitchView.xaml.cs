using System.Windows.Input;
using SkillReporter.Core.Presentation.Localization;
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
        /// Two-way binding lets a flip of the switch write the new state back to the bound source
        /// without extra wiring.
        /// </summary>
        public static readonly BindableProperty IsToggledProperty = BindableProperty.Create(nameof(IsToggled), typeof(bool), typeof(TitleSwitchView), null, defaultBindingMode: BindingMode.TwoWay);
        public static readonly BindableProperty IsEnabledWithTapProperty = BindableProperty.Create(nameof(IsEnabledWithTap), typeof(bool), typeof(TitleSwitchView), true);
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(TitleSwitchView), default(ICommand), BindingMode.TwoWay);
        /// <summary>
        /// The localized default is read once, when the type is first initialized, so a later
        /// culture change does not alter the default for new rows; bind OnText to follow it.
        /// </summary>
        public static readonly BindableProperty OnTextProperty = BindableProperty.Create(nameof(OnText), typeof(string), typeof(TitleSwitchView), Resources.On);
        /// <summary>
        /// Same one-time read of the localized default as OnText.
        /// </summary>
        public static readonly BindableProperty OffTextProperty = BindableProperty.Create(nameof(OffText), typeof(string), typeof(TitleSwitchView), Resources.Off);
        public static readonly BindableProperty DescriptionLineBreakModeProperty = BindableProperty.Create(nameof(DescriptionLineBreakMode), typeof(LineBreakMode), typeof(TitleSwitchView), LineBreakMode.WordWrap);
        public static readonly BindableProperty IsOnVisibleProperty = BindableProperty.Create(nameof(IsOnVisible), typeof(bool), typeof(TitleSwitchView), true);
        public static readonly BindableProperty IsOffVisibleProperty = BindableProperty.Create(nameof(IsOffVisible), typeof(bool), typeof(TitleSwitchView), true);
        /// <summary>
        /// The handler runs only when the value actually changes, so leaving it at its false
        /// default never calls it.
        /// </summary>
        public static readonly BindableProperty AutoChangeLeftLabelTextProperty = BindableProperty.Create(nameof(AutoChangeLeftLabelText), typeof(bool), typeof(TitleSwitchView), false, propertyChanged: OnAutoChangeLeftLabelTextProperty);
        /// <summary>
        /// The separator shows unless turned off, so a row placed last in a list needs this set to
        /// false to hide it.
        /// </summary>
        public static readonly BindableProperty IsSeparatorVisibleProperty = BindableProperty.Create(nameof(IsSeparatorVisible), typeof(bool), typeof(TitleSwitchView), true);
    }
}
