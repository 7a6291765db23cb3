/*
 * Code-behind for a build-time-compiled XAML view that only loads its markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SkillReporter.Forms.Views.AedControl.Cell
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class LanguageItemCell : ContentView
	{
		public LanguageItemCell()
		{
			// Builds the view's elements from its XAML.
			InitializeComponent();
		}
	}
}
