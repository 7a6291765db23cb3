using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SkillReporter.Forms.Views.AedControl.Items
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AedControlItemCell : ContentView
    {
        public AedControlItemCell()
        {
            // Builds the views from the compiled XAML; named elements are null until then.
            // Builds the XAML card, whose bindings read the inherited item BindingContext.
            InitializeComponent();
        }
    }
}
