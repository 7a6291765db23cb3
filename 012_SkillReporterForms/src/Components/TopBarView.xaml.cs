/*
 * A reusable top-bar layout, built on a Grid, whose settings are bindable properties so pages can
 * set them in XAML or bind them to a view model. Every property uses two-way binding by default.
 * Only RightContainer has code that acts on a change: it moves the new view into the Container
 * element defined in the markup.
 */
namespace SkillReporter.Forms.Components
{
	[global::Xamarin.Forms.Xaml.XamlCompilation(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
	public partial class TopBarView : global::Xamarin.Forms.Grid
	{
		/// <summary>
		/// The default for a string is null, so the bar has no title until one is set or bound.
		/// </summary>
		public static readonly global::Xamarin.Forms.BindableProperty TitleProperty = global::Xamarin.Forms.BindableProperty.Create("Title", typeof(string), typeof(global::SkillReporter.Forms.Components.TopBarView), default, defaultBindingMode: global::Xamarin.Forms.BindingMode.TwoWay);
		public string Title
		{
			get
			{
				return (string)GetValue(TopBarView.TitleProperty);
			}
			set
			{
				SetValue(TopBarView.TitleProperty, value);
			}
		}
		/// <summary>
		/// The default is true, so the flag must be set to false explicitly to turn it off.
		/// </summary>
		public static readonly global::Xamarin.Forms.BindableProperty HasBackButtonProperty = global::Xamarin.Forms.BindableProperty.Create("HasBackButton", typeof(bool), typeof(global::SkillReporter.Forms.Components.TopBarView), true, defaultBindingMode: global::Xamarin.Forms.BindingMode.TwoWay);
		public bool HasBackButton
		{
			get
			{
				return (bool)GetValue(TopBarView.HasBackButtonProperty);
			}
			set
			{
				SetValue(TopBarView.HasBackButtonProperty, value);
			}
		}
		public static readonly global::Xamarin.Forms.BindableProperty IsBackButtonEnabledProperty = global::Xamarin.Forms.BindableProperty.Create("IsBackButtonEnabled", typeof(bool), typeof(global::SkillReporter.Forms.Components.TopBarView), true, defaultBindingMode: global::Xamarin.Forms.BindingMode.TwoWay);
		public bool IsBackButtonEnabled
		{
			get
			{
				return (bool)GetValue(TopBarView.IsBackButtonEnabledProperty);
			}
			set
			{
				SetValue(TopBarView.IsBackButtonEnabledProperty, value);
			}
		}
		/// <summary>
		/// Null by default, so no command runs until a page supplies one.
		/// </summary>
		public static readonly global::Xamarin.Forms.BindableProperty BackButtonCommandProperty = global::Xamarin.Forms.BindableProperty.Create("BackButtonCommand", typeof(global::System.Windows.Input.ICommand), typeof(global::SkillReporter.Forms.Components.TopBarView), default, defaultBindingMode: global::Xamarin.Forms.BindingMode.TwoWay);
		public global::System.Windows.Input.ICommand BackButtonCommand
		{
			get
			{
				return (global::System.Windows.Input.ICommand)GetValue(TopBarView.BackButtonCommandProperty);
			}
			set
			{
				SetValue(TopBarView.BackButtonCommandProperty, value);
			}
		}
		/// <summary>
		/// Xamarin.Forms calls the change handler only after the stored value actually changes, so
		/// assigning the same view again does nothing.
		/// </summary>
		public static readonly global::Xamarin.Forms.BindableProperty RightContainerProperty = global::Xamarin.Forms.BindableProperty.Create("RightContainer", typeof(global::Xamarin.Forms.View), typeof(global::SkillReporter.Forms.Components.TopBarView), default, defaultBindingMode: global::Xamarin.Forms.BindingMode.TwoWay, propertyChanged: OnRightContainerPropertyChanged);
		public global::Xamarin.Forms.View RightContainer
		{
			get
			{
				return (global::Xamarin.Forms.View)GetValue(TopBarView.RightContainerProperty);
			}
			set
			{
				SetValue(TopBarView.RightContainerProperty, value);
			}
		}
		public TopBarView()
		{
			// Loads the markup and fills in the named elements, including Container, which the
			// change handler writes into.
			InitializeComponent();
		}
		private static void OnRightContainerPropertyChanged(global::Xamarin.Forms.BindableObject bindable, object oldValue, object newValue)
		{
			// The handler is static and shared, so it gets the instance from the bindable
			// argument.
			var view = bindable as global::SkillReporter.Forms.Components.TopBarView;
			if (view != null)
			{
				var innerView = newValue as global::Xamarin.Forms.View;
				// A null new value skips the assignment, so Container keeps the view it already
				// shows.
				if (innerView != null)
					view.Container.Content = innerView;
			}
		}
	}
}
