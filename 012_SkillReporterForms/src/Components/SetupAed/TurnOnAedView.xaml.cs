/*
 * A Xamarin.Forms content view whose layout is compiled from its paired XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SkillReporter.Forms.Components.SetupAed
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TurnOnAedView : ContentView
    {
        public TurnOnAedView()
        {
            // Builds the XAML-declared children; named elements are null until this runs.
            InitializeComponent();
        }
    }
}
