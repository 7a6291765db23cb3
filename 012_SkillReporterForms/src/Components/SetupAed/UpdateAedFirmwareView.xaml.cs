/*
 * A Xamarin.Forms content view whose layout comes entirely from its build-time compiled XAML
 * markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SkillReporter.Forms.Components.SetupAed
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UpdateAedFirmwareView : ContentView
    {
        public UpdateAedFirmwareView()
        {
            // Builds the XAML-declared elements; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
