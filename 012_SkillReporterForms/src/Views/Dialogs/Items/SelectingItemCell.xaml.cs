/*
 * Code-behind for an MvvmCross content view whose layout comes from XAML compiled at build time.
 */
using MvvmCross.Forms.Views;
using Xamarin.Forms.Xaml;

namespace SkillReporter.Forms.Views.Dialogs.Items
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectingItemCell : MvxContentView
    {
        public SelectingItemCell()
        {
            // Builds the view's elements from its XAML markup.
            InitializeComponent();
        }
    }
}
