/*
 * Code-behind for a resource dictionary defined in XAML and compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SkillReporter.Forms.Styles
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NavigationPageStyle : ResourceDictionary
    {
        public NavigationPageStyle()
        {
            // Loads the entries declared in the paired XAML; without this call the dictionary
            // stays empty.
            InitializeComponent();
        }
    }
}
