/*
 * A page bound to CompareViewModel that MvvmCross shows modally, with its XAML markup compiled at
 * build time.
 */
using SkillReporter.Core.Presentation.ViewModels;
using SkillReporter.Forms.Views.Base;
using MvvmCross.Forms.Presenters.Attributes;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SkillReporter.Forms.Views
{
    [MvxModalPresentation]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CompareView : BaseContentPage<CompareViewModel>
    {
        public CompareView()
        {
            // Builds the page from its XAML; named elements from the markup are null until this
            // runs.
            InitializeComponent();
        }
    }
}
