/*
 * Code-behind for a content view whose XAML layout is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SkillReporter.Forms.Views.AedControl.Cell
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SetupLanguageItemCell : ContentView
	{
		public SetupLanguageItemCell()
		{
			// Builds the element tree declared in the matching XAML file.
			InitializeComponent();
		}
	}
}
