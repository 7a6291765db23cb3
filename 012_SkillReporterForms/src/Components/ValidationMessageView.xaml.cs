/*
 * A stack layout that shows a validation message, with bindable properties for an icon source,
 * icon color, text color, message text and a caller-supplied label view. The first four only hold
 * values for the XAML to bind to. Setting Label puts the given view into the LabelContainer
 * defined in the XAML. InitializeComponent runs in the constructor, so LabelContainer exists
 * before any outside code can set Label.
 */
namespace SkillReporter.Forms.Components
{
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class ValidationMessageView : global::Xamarin.Forms.StackLayout
	{
		public string ImageSource
		{
			get { return (string)GetValue (ImageSourceProperty); }
			set { SetValue (ImageSourceProperty, value); }
		}

		/// <summary>
		/// Defaults to an embedded warning icon, and the binding is two-way so a bound source sees
		/// changes made here.
		/// </summary>
		public static readonly global::Xamarin.Forms.BindableProperty ImageSourceProperty = global::Xamarin.Forms.BindableProperty.Create ("ImageSource", typeof(string), typeof(OtpComponentView), "resource://SkillReporter.Forms.Resources.warning.svg", global::Xamarin.Forms.BindingMode.TwoWay, null, null, null, null, null);

		public global::Xamarin.Forms.Color ImageColor
		{
			get { return (global::Xamarin.Forms.Color)GetValue (ImageColorProperty); }
			set { SetValue (ImageColorProperty, value); }
		}

		/// <summary>
		/// The default color is looked up by name once, when the static fields are initialized, so
		/// later style changes do not alter it.
		/// </summary>
		public static readonly global::Xamarin.Forms.BindableProperty ImageColorProperty = global::Xamarin.Forms.BindableProperty.Create ("ImageColor", typeof(global::Xamarin.Forms.Color), typeof(OtpComponentView), SkillReporter.Core.Infrastructure.Helpers.StyleHelper.GetColor ("WildWatermelon"), global::Xamarin.Forms.BindingMode.TwoWay, null, null, null, null, null);

		public global::Xamarin.Forms.Color TextColor
		{
			get { return (global::Xamarin.Forms.Color)GetValue (TextColorProperty); }
			set { SetValue (TextColorProperty, value); }
		}

		public static readonly global::Xamarin.Forms.BindableProperty TextColorProperty = global::Xamarin.Forms.BindableProperty.Create ("TextColor", typeof(global::Xamarin.Forms.Color), typeof(OtpComponentView), SkillReporter.Core.Infrastructure.Helpers.StyleHelper.GetColor ("Red"), global::Xamarin.Forms.BindingMode.TwoWay, null, null, null, null, null);

		public string Text
		{
			get { return (string)GetValue (TextProperty); }
			set { SetValue (TextProperty, value); }
		}

		/// <summary>
		/// There is no default, so the message stays null until it is bound or set.
		/// </summary>
		public static readonly global::Xamarin.Forms.BindableProperty TextProperty = global::Xamarin.Forms.BindableProperty.Create ("Text", typeof(string), typeof(OtpComponentView), null, global::Xamarin.Forms.BindingMode.TwoWay, null, null, null, null, null);

		public global::Xamarin.Forms.View Label
		{
			get { return (global::Xamarin.Forms.View)GetValue (LabelProperty); }
			set { SetValue (LabelProperty, value); }
		}

		/// <summary>
		/// This is the only property with a change callback; the others rely on their XAML bindings
		/// alone.
		/// </summary>
		public static readonly global::Xamarin.Forms.BindableProperty LabelProperty = global::Xamarin.Forms.BindableProperty.Create ("Label", typeof(global::Xamarin.Forms.View), typeof(OtpComponentView), null, global::Xamarin.Forms.BindingMode.TwoWay, null, propertyChanged: OnLabelChanged);

		public ValidationMessageView()
		{
			InitializeComponent ();
		}

		private static void OnLabelChanged(global::Xamarin.Forms.BindableObject bindableObject, object oldValue, object newValue)
		{
			// Null or non-view values leave the container's current content in place, so setting
			// Label to null does not remove the old view.
			if (newValue != null && newValue is global::Xamarin.Forms.View)
			{
				ValidationMessageView instance = bindableObject as ValidationMessageView;

				// Clearing first keeps the container to a single child, and instance.Label reads
				// back the value just stored, which is the same as newValue.
				instance.LabelContainer.Children.Clear();
				instance.LabelContainer.Children.Add(instance.Label);
			}
		}
	}
}
