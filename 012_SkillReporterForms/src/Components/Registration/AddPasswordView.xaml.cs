/*
 * Code-behind for a Xamarin.Forms content view whose XAML layout is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SkillReporter.Forms.Components.Registration
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddPasswordView : ContentView
    {
        public AddPasswordView()
        {
            // Creates the controls declared in the paired XAML, so it must run before they are
            // used.
            InitializeComponent();
        }
    }
}
