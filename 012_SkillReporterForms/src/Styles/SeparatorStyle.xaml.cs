/*
 * Code-behind for a build-time compiled XAML resource dictionary; constructing it loads the
 * markup's resources.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SkillReporter.Forms.Styles
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SeparatorStyle : ResourceDictionary
    {
        public SeparatorStyle()
        {
            InitializeComponent();
        }
    }
}
