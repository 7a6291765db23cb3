/*
 * A Xamarin.Forms button built on HoverFrame whose text, styles and per-state colors come from
 * bindable properties. Changes to most color properties go through OnChangeColor to UpdateColors,
 * which uses IsEnabled to pick normal or disabled colors and paints MainContainer, TitleLabel,
 * DescriptionLabel and AnimationBackground. A tap runs a background touch animation, which
 * receives Command and CommandParameter, together with a title color animation, then repaints and
 * raises Clicked. When HoverText is non-blank, hover start swaps it in with the hover colors, and
 * hover end puts the saved text back.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using MvvmCross.Commands;
using SkillReporter.Forms.Controls;
using SkillReporter.Forms.Infrastructure.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SkillReporter.Forms.Components {
	
	
	public partial class AppButton : HoverFrame {
		
		public static readonly BindableProperty TextProperty = BindableProperty.Create("Text", typeof(string), typeof(AppButton), null, BindingMode.OneWay);
		
		public static readonly BindableProperty HoverTextProperty = BindableProperty.Create("HoverText", typeof(string), typeof(AppButton), null, BindingMode.OneWay);
		
		public static readonly BindableProperty DescriptionProperty = BindableProperty.Create("Description", typeof(string), typeof(AppButton), null, BindingMode.OneWay);
		
		public static readonly BindableProperty TextStyleProperty = BindableProperty.Create("TextStyle", typeof(Style), typeof(AppButton), null, BindingMode.OneWay);
		
		public static readonly BindableProperty DescriptionStyleProperty = BindableProperty.Create("DescriptionStyle", typeof(Style), typeof(AppButton), null, BindingMode.OneWay);
		
		/// <summary>
		/// All four text-state colors default to DarkGray, so the states look the same until they
		/// are set. TextColor is used for both the title and the description label.
		/// </summary>
		public static readonly BindableProperty TextColorProperty = BindableProperty.Create("TextColor", typeof(Color), typeof(AppButton), Color.DarkGray, BindingMode.OneWay, propertyChanged: OnChangeColor);
		
		public static readonly BindableProperty PressedTextColorProperty = BindableProperty.Create("PressedTextColor", typeof(Color), typeof(AppButton), Color.DarkGray, BindingMode.OneWay, propertyChanged: OnChangeColor);
		
		public static readonly BindableProperty HoverTextColorProperty = BindableProperty.Create("HoverTextColor", typeof(Color), typeof(AppButton), Color.DarkGray, BindingMode.OneWay, propertyChanged: OnChangeColor);
		
		public static readonly BindableProperty DisabledTextColorProperty = BindableProperty.Create("DisabledTextColor", typeof(Color), typeof(AppButton), Color.DarkGray, BindingMode.OneWay, propertyChanged: OnChangeColor);
		
		/// <summary>
		/// Typed as the MvvmCross IMvxCommand rather than ICommand, and passed as-is to the
		/// background touch animation.
		/// </summary>
		public static readonly BindableProperty CommandProperty = BindableProperty.Create("Command", typeof(IMvxCommand), typeof(AppButton), null, BindingMode.OneWay);
		
		public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create("CommandParameter", typeof(object), typeof(AppButton), null, BindingMode.OneWay);
		
		public static readonly BindableProperty TitleLineBreakModeProperty = BindableProperty.Create("TitleLineBreakMode", typeof(LineBreakMode), typeof(AppButton), LineBreakMode.NoWrap, BindingMode.OneWay);
		
		public static readonly BindableProperty NormalBackgroundColorProperty = BindableProperty.Create("NormalBackgroundColor", typeof(Color), typeof(AppButton), Color.DarkBlue, BindingMode.OneWay, propertyChanged: OnChangeColor);
		
		public static readonly BindableProperty PressedBackgroundColorProperty = BindableProperty.Create("PressedBackgroundColor", typeof(Color), typeof(AppButton), Color.DarkBlue, BindingMode.OneWay, propertyChanged: OnChangeColor);
		
		public static readonly BindableProperty DisabledBackgroundColorProperty = BindableProperty.Create("DisabledBackgroundColor", typeof(Color), typeof(AppButton), Color.LightGray, BindingMode.OneWay, propertyChanged: OnChangeColor);
		
		/// <summary>
		/// Unlike the other color properties, this one has no propertyChanged callback, so
		/// assigning it does not trigger UpdateColors.
		/// </summary>
		public static readonly BindableProperty HoverBackgroundColorProperty = BindableProperty.Create("HoverBackgroundColor", typeof(Color), typeof(AppButton), Color.LightSkyBlue, BindingMode.OneWay);
		
		public static readonly BindableProperty NormalBorderColorProperty = BindableProperty.Create("NormalBorderColor", typeof(Color), typeof(AppButton), Color.Transparent, BindingMode.OneWay, propertyChanged: OnChangeColor);
		
		public static readonly BindableProperty HoverBorderColorProperty = BindableProperty.Create("HoverBorderColor", typeof(Color), typeof(AppButton), Color.Transparent, BindingMode.OneWay, propertyChanged: OnChangeColor);
		
		public static readonly BindableProperty PressedBorderColorProperty = BindableProperty.Create("PressedBorderColor", typeof(Color), typeof(AppButton), Color.Transparent, BindingMode.OneWay, propertyChanged: OnChangeColor);
		
		public static readonly BindableProperty DisabledBorderColorProperty = BindableProperty.Create("DisabledBorderColor", typeof(Color), typeof(AppButton), Color.Transparent, BindingMode.OneWay, propertyChanged: OnChangeColor);
		
		public static readonly BindableProperty IsBusyModeProperty = BindableProperty.Create("IsBusyMode", typeof(bool), typeof(AppButton), false, BindingMode.OneWay);
		
		/// <summary>
		/// Text as it was when hover started, so the hover-finished handler can restore it. It is
		/// written only when HoverText is non-blank.
		/// </summary>
		private string _textBeforeHover;
		
		/// <summary>
		/// Raised only after both tap animations have completed and colors have been reapplied.
		/// </summary>
		public event EventHandler<EventArgs> Clicked;
		
		public string Text {
			get { return (string)GetValue(TextProperty); }
			set { SetValue(TextProperty, value); }
		}
		
		public string HoverText {
			get { return (string)GetValue(HoverTextProperty); }
			set { SetValue(HoverTextProperty, value); }
		}
		
		public string Description {
			get { return (string)GetValue(DescriptionProperty); }
			set { SetValue(DescriptionProperty, value); }
		}
		
		public Style TextStyle {
			get { return (Style)GetValue(TextStyleProperty); }
			set { SetValue(TextStyleProperty, value); }
		}
		
		public Style DescriptionStyle {
			get { return (Style)GetValue(DescriptionStyleProperty); }
			set { SetValue(DescriptionStyleProperty, value); }
		}
		
		public Color TextColor {
			get { return (Color)GetValue(TextColorProperty); }
			set { SetValue(TextColorProperty, value); }
		}
		
		public Color PressedTextColor {
			get { return (Color)GetValue(PressedTextColorProperty); }
			set { SetValue(PressedTextColorProperty, value); }
		}
		
		public Color HoverTextColor {
			get { return (Color)GetValue(HoverTextColorProperty); }
			set { SetValue(HoverTextColorProperty, value); }
		}
		
		public Color DisabledTextColor {
			get { return (Color)GetValue(DisabledTextColorProperty); }
			set { SetValue(DisabledTextColorProperty, value); }
		}
		
		public IMvxCommand Command {
			get { return (IMvxCommand)GetValue(CommandProperty); }
			set { SetValue(CommandProperty, value); }
		}
		
		public object CommandParameter {
			get { return GetValue(CommandParameterProperty); }
			set { SetValue(CommandParameterProperty, value); }
		}
		
		public LineBreakMode TitleLineBreakMode {
			get { return (LineBreakMode)GetValue(TitleLineBreakModeProperty); }
			set { SetValue(TitleLineBreakModeProperty, value); }
		}
		
		public Color NormalBackgroundColor {
			get { return (Color)GetValue(NormalBackgroundColorProperty); }
			set { SetValue(NormalBackgroundColorProperty, value); }
		}
		
		public Color PressedBackgroundColor {
			get { return (Color)GetValue(PressedBackgroundColorProperty); }
			set { SetValue(PressedBackgroundColorProperty, value); }
		}
		
		public Color DisabledBackgroundColor {
			get { return (Color)GetValue(DisabledBackgroundColorProperty); }
			set { SetValue(DisabledBackgroundColorProperty, value); }
		}
		
		public Color HoverBackgroundColor {
			get { return (Color)GetValue(HoverBackgroundColorProperty); }
			set { SetValue(HoverBackgroundColorProperty, value); }
		}
		
		public Color NormalBorderColor {
			get { return (Color)GetValue(NormalBorderColorProperty); }
			set { SetValue(NormalBorderColorProperty, value); }
		}
		
		public Color HoverBorderColor {
			get { return (Color)GetValue(HoverBorderColorProperty); }
			set { SetValue(HoverBorderColorProperty, value); }
		}
		
		public Color PressedBorderColor {
			get { return (Color)GetValue(PressedBorderColorProperty); }
			set { SetValue(PressedBorderColorProperty, value); }
		}
		
		public Color DisabledBorderColor {
			get { return (Color)GetValue(DisabledBorderColorProperty); }
			set { SetValue(DisabledBorderColorProperty, value); }
		}
		
		public bool IsBusyMode {
			get { return (bool)GetValue(IsBusyModeProperty); }
			set { SetValue(IsBusyModeProperty, value); }
		}
		
		public AppButton() {
			this.InitializeComponent();
		}
		
		/// <summary>
		/// Callback shared by the color properties. The as-cast with ?. makes it do nothing for any
		/// bindable that is not an AppButton. Default values do not invoke it, so within this class
		/// colors are first applied when a color property is assigned, IsEnabled changes or a tap
		/// completes.
		/// </summary>
		private static void OnChangeColor(BindableObject bindable, object oldValue, object newValue) {
			(bindable as AppButton)?.UpdateColors();
		}
		
		/// <summary>
		/// async void because it is an event handler. Both animations start at once, and
		/// Task.WhenAll waits until the longer one finishes. This method does not execute Command
		/// itself; it only hands it and CommandParameter to the background animation.
		/// </summary>
		private async void TapGestureRecognizerTapped(object sender, EventArgs e) {
			await Task.WhenAll(
				AnimationBackground.TouchAnimationAsync(Command, CommandParameter),
				TitleLabel.TextAnimationAsync(PressedTextColor));
			// Reapplies the normal or disabled colors over whatever the title animation and any
			// hover left on the label and border.
			UpdateColors();
			Clicked?.Invoke(this, EventArgs.Empty);
		}
		
		/// <summary>
		/// Only the text is restored here. The hover text color and hover border color stay on
		/// TitleLabel and AnimationBackground until UpdateColors next runs, for example after a tap
		/// or an IsEnabled change.
		/// </summary>
		private void HoverFrameViewHoverFinished(object sender, EventArgs e) {
			if (!string.IsNullOrWhiteSpace(HoverText)) {
				// Any Text assigned while hovering is replaced by the saved value.
				Text = _textBeforeHover;
			}
		}
		
		/// <summary>
		/// Example: with Text "Save" and HoverText "Save now", hover saves "Save", shows "Save
		/// now", and hover end shows "Save" again. A null, empty or whitespace HoverText skips
		/// everything, including the color changes.
		/// </summary>
		private void HoverFrameViewHoverStarted(object sender, EventArgs e) {
			if (!string.IsNullOrWhiteSpace(HoverText)) {
				_textBeforeHover = Text;
				Text = HoverText;
				TitleLabel.TextColor = HoverTextColor;
				AnimationBackground.BorderColor = HoverBorderColor;
			}
		}
		
		/// <summary>
		/// Reacts only to "IsEnabled". UpdateColors then reads the button's own IsEnabled to choose
		/// between normal and disabled colors.
		/// </summary>
		private void OnContainerPropertyChanged(object sender, PropertyChangedEventArgs e) {
			if (e.PropertyName == "IsEnabled") {
				UpdateColors();
			}
		}
		
		/// <summary>
		/// Two-way choice on IsEnabled; pressed and hover colors are never selected here. Example
		/// with defaults and IsEnabled false: LightGray background, DarkGray text on both labels
		/// and a Transparent border. With IsEnabled true the background becomes DarkBlue.
		/// </summary>
		private void UpdateColors() {
			MainContainer.BackgroundColor = IsEnabled ? NormalBackgroundColor : DisabledBackgroundColor;
			TitleLabel.TextColor = IsEnabled ? TextColor : DisabledTextColor;
			DescriptionLabel.TextColor = IsEnabled ? TextColor : DisabledTextColor;
			AnimationBackground.BorderColor = IsEnabled ? NormalBorderColor : DisabledBorderColor;
		}
	}
}
