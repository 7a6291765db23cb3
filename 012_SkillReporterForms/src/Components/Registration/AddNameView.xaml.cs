/*
 * Code-behind for a Xamarin.Forms content view whose XAML layout is compiled at build time.
 */
using SkillReporter.Core.Presentation.Localization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SkillReporter.Forms.Components.Registration
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddNameView : ContentView
    {
        public AddNameView()
        {
            // Loads the XAML-declared content, which must happen before any named child element is
            // used.
            InitializeComponent();
        }
    }
}
