/*
 * Code-behind for an MvvmCross content view whose XAML markup is compiled at build time.
 */
using MvvmCross.Forms.Views;
using Xamarin.Forms.Xaml;
namespace SkillReporter.Forms.Views.Training.Cell
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BabyTrainingItemCell : MvxContentView
    {
        /// <summary>
        /// InitializeComponent builds the elements declared in the paired XAML; without it the view
        /// stays empty.
        /// </summary>
        public BabyTrainingItemCell() => InitializeComponent();
    }
}
