/*
 * Provides a row view that passes taps to a bindable command and uses either a phone or a tablet
 * container depending on the device idiom. A bindable background color is routed through its
 * change callback to the container for the current idiom. A tap runs the command with the row's
 * binding context, then fades that container out and back in.
 */
#region

using MvvmCross.Commands;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

#endregion

namespace SkillReporter.Forms.Views.Results.Cell
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SessionCell : ContentView
	{
		#region Public static readonly properties

		public static readonly BindableProperty CommandProperty = BindableProperty.Create("Command", typeof(IMvxCommand), typeof(SessionCell));

		/// <summary>
		/// Defaults to Transparent, and the change callback applies a color to the container only
		/// when the value actually changes.
		/// </summary>
		public static readonly BindableProperty RowBackgroundColorProperty = BindableProperty.Create("RowBackgroundColor", typeof(Color), typeof(SessionCell), Color.Transparent, propertyChanged: OnRowBackgroundColorChanged);

		#endregion

		#region Public properties

		public IMvxCommand Command
		{
			get => (IMvxCommand)GetValue(CommandProperty);
			set => SetValue(CommandProperty, value);
		}

		public Color RowBackgroundColor
		{
			get => (Color)GetValue(RowBackgroundColorProperty);
			set => SetValue(RowBackgroundColorProperty, value);
		}

		#endregion

		#region Constructors

		public SessionCell() => InitializeComponent();

		#endregion

		#region Call back methods

		/// <summary>
		/// The cast holds because this property is registered with SessionCell as its owner.
		/// </summary>
		static void OnRowBackgroundColorChanged(BindableObject bindable, object oldValue, object newValue) => ((SessionCell)bindable).UpdateRowBackgroundColor((Color)newValue);

		async void OnSessionCellTapped(object sender, System.EventArgs e)
		{
			// The row's session goes to the command the page binds (ShowResultDetailsCommand).
			Command?.Execute(BindingContext);
			// The command runs before the fade, so the 600 ms animation does not delay it.
			var cell = Device.Idiom == TargetIdiom.Phone ? SessionCellContainerPhone : SessionCellContainerTablet;
			var originalColor = cell.BackgroundColor;
			await cell.FadeTo(0, 100);
			// A container whose background hex matches this value fades back to 0.6 opacity
			// instead of full opacity.
			await cell.FadeTo(originalColor.ToHex() == "#50b3ac" ? 0.6 : 1, 500);
		}

		/// <summary>
		/// Only the container for the current idiom is colored; the other keeps the color set in
		/// its markup.
		/// </summary>
		void UpdateRowBackgroundColor(Color value) => ((Device.Idiom == TargetIdiom.Phone) ? SessionCellContainerPhone : SessionCellContainerTablet).BackgroundColor = value;

		#endregion
	}
}
