/*
 * Code-behind for a Xamarin.Forms content view whose XAML layout is compiled at build time.
 */
using SkillReporter.Forms.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SkillReporter.Forms.Components.Registration
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddEmailAddressView : ContentView
    {
        public AddEmailAddressView()
        {
            // Builds the elements declared in the paired XAML; this must run before they are used.
            InitializeComponent();
        }
    }
}
