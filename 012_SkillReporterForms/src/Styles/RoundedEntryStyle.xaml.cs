/*
 * Code-behind for a XAML resource dictionary; the constructor loads its markup through
 * InitializeComponent.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SkillReporter.Forms.Styles
{
    public partial class RoundedEntryStyle : ResourceDictionary
    {
        public RoundedEntryStyle()
        {
            InitializeComponent();
        }
    }
}
