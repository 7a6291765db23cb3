/*
 * Code-behind for a resource dictionary whose entries are loaded from build-compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SkillReporter.Forms.Styles
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Colors : ResourceDictionary
	{
		public Colors ()
		{
			InitializeComponent ();
		}
	}
}
