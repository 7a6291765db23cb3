/*
 * Code-behind for a Xamarin.Forms ContentView whose XAML layout is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SkillReporter.Forms.Components.SetupAed
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LanguageConfigView : ContentView
    {
        public LanguageConfigView()
        {
            // Builds the XAML-declared children, so named elements stay null until this call.
            InitializeComponent();
        }
    }
}
