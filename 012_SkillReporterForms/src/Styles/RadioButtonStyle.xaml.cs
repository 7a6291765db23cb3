/*
 * Code-behind for a ResourceDictionary whose XAML markup is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SkillReporter.Forms.Styles
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RadioButtonStyle : ResourceDictionary
    {
        public RadioButtonStyle()
        {
            // Loads the resources declared in the paired XAML; without this call the dictionary
            // stays empty.
            InitializeComponent();
        }
    }
}
