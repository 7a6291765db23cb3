using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SkillReporter.Forms.Components.SetupAed
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SearchAedDevicesView : ContentView
    {
        /// <summary>
        /// Everything shown on screen is declared in the compiled XAML; code-behind adds nothing.
        /// </summary>
        public SearchAedDevicesView()
        {
            // Must run first, because it builds the XAML tree and its bindings.
            InitializeComponent();
        }
    }
}
