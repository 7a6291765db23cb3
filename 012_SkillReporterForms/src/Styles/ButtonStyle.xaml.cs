/*
 * Code-behind for a resource dictionary whose entries are defined in build-compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SkillReporter.Forms.Styles
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ButtonStyle : ResourceDictionary
    {
        public ButtonStyle()
        {
            // Loads the entries from the XAML; without this call the dictionary stays empty.
            InitializeComponent();
        }
    }
}
