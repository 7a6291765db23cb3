/*
 * Code-behind for a popup page typed to RaceDetailsViewModel, with its XAML compiled at build
 * time.
 */
using SkillReporter.Core.Presentation.ViewModels.Race;
using SkillReporter.Forms.Presenters.Attributes;
using SkillReporter.Forms.Views.Base;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SkillReporter.Forms.Views.Race
{

    [XamlCompilation(XamlCompilationOptions.Compile)]
    [MvxPopUpPage]
    public partial class RaceDetailsDialog : BasePopupPage<RaceDetailsViewModel>
    {
        public RaceDetailsDialog()
        {
            // Builds the controls declared in the page's XAML.
            InitializeComponent();
        }
    }
}
