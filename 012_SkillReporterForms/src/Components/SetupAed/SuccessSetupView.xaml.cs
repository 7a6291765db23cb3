/*
 * Code-behind for a Xamarin.Forms view whose content comes entirely from its compiled XAML markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SkillReporter.Forms.Components.SetupAed {
    /// <summary>
    /// SuccessSetupView
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SuccessSetupView : ContentView {
        /// <summary>
        /// Constructor
        /// </summary>
        public SuccessSetupView() {
            // Builds the elements declared in that XAML.
            InitializeComponent();
        }
    }
}
