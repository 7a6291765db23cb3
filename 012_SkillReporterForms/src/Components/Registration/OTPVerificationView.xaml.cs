/*
 * A Xamarin.Forms content view whose layout comes from XAML compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SkillReporter.Forms.Components.Registration
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OTPVerificationView : ContentView
    {
        public OTPVerificationView()
        {
            // Creates the children declared in XAML; without this call the view stays empty.
            InitializeComponent();
        }
    }
}
