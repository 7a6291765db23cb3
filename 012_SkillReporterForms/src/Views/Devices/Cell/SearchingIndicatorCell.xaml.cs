/*
 * Code-behind for a StackLayout whose children are declared in build-compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SkillReporter.Forms.Views.Devices.Cell
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SearchingIndicatorCell : StackLayout
    {
        public SearchingIndicatorCell()
        {
            // Builds the XAML-declared children; without it the layout stays empty.
            InitializeComponent();
        }
    }
}
