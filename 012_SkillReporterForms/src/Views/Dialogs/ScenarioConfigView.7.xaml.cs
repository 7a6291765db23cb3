using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SkillReporter.Forms.Components;
using SkillReporter.Forms.Presenters.Attributes;
using SkillReporter.Forms.Views.Base;
using SkillReporter.Core.Presentation.Dialogs;

namespace SkillReporter.Forms.Views.Dialogs
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	[MvxPopUpPage]
	public partial class ScenarioConfigView : BasePopupPage<ScenarioConfigViewModel>
	{
		private View CreateScenarioItemView()
		{
			var content = new StackLayout
			{
				HeightRequest = 48d,
				Padding = new Thickness(8d, 0d, 8d, 0d),
				Orientation = StackOrientation.Horizontal,
				Spacing = 0d
			};

			var title = new Label
			{
				Margin = new Thickness(0d),
				WidthRequest = 16d,
				VerticalOptions = LayoutOptions.Center,
				VerticalTextAlignment = TextAlignment.Center,
				Style = FindResource<Style>("BoldMediumFontStyle"),
				TextColor = FindResource<Color>("DarkPrimary")
			};
			title.SetBinding(Label.TextProperty, "Title");
			content.Children.Add(title);

			// One indicator icon per array entry, added left to right after the title, so the row
			// always shows five icons.
			foreach (var value in new[] { "4", "0", "2", "0", "1" })
			{
				var icon = new ImageScenarioView
				{
					HeightRequest = 16d,
					WidthRequest = 16d
				};
				icon.TintColor = FindResource<Color>("DarkPrimary");
				icon.SetValue(ImageScenarioView.ValueProperty, value);
				content.Children.Add(icon);
			}

			var background = new SelectableBackgroundView
			{
				Margin = new Thickness(0d),
				Padding = new Thickness(0d),
				BackgroundColor = Color.White
			};
			// The horizontal row becomes the content of the selectable background, which is the
			// view returned.
			background.SetValue(SelectableBackgroundView.MainContentProperty, content);
			return background;
		}

		/// <summary>
		/// Looks the key up in this page's resources first, then in the application's; returns
		/// default(T) when neither has it, so a missing Color comes back as its default value and a
		/// missing Style as null. A found value of another type throws on the cast.
		/// </summary>
		private T FindResource<T>(string key)
		{
			if (Resources != null && Resources.TryGetValue(key, out var value))
			{
				return (T)value;
			}

			if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
			{
				return (T)value;
			}

			return default(T);
		}
	}
}
