/*
 * Code-behind for a content view whose layout comes from XAML compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SkillReporter.Forms.Views.AedControl.Cell
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AedDeviceItemCell : ContentView
    {
        public AedDeviceItemCell()
        {
            // Builds the XAML-defined children; named elements are null until this runs.
            InitializeComponent();
        }
    }
}
