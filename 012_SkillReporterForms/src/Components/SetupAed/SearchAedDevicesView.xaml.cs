using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SkillReporter.Forms.Components.SetupAed
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SearchAedDevicesView : ContentView
    {
        public SearchAedDevicesView()
        {
            // Loads the markup layout; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
