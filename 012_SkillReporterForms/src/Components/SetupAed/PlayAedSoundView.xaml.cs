/*
 * Code-behind for a reusable Xamarin.Forms view whose XAML layout is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SkillReporter.Forms.Components.SetupAed
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PlayAedSoundView : ContentView
    {
        public PlayAedSoundView()
        {
            // Loads the XAML-declared controls; named elements are null until this runs.
            InitializeComponent();
        }
    }
}
