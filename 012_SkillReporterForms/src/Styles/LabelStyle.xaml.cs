/*
 * Code-behind for a resource dictionary whose entries are defined in XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SkillReporter.Forms.Styles
{
	public partial class LabelStyle : ResourceDictionary
	{
		/// <summary>
		/// InitializeComponent loads the XAML entries; without it the dictionary stays empty.
		/// </summary>
		public LabelStyle() => InitializeComponent();
	}
}
