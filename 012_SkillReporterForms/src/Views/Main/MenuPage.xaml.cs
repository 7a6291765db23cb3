/*
 * Defines the page for MenuViewModel, which MvvmCross places in the master pane of a master-detail
 * layout.
 */
using MvvmCross.Forms.Presenters.Attributes;
using MvvmCross.Forms.Views;
using SkillReporter.Core.Presentation.ViewModels.Main;
using Xamarin.Forms.Xaml;

namespace SkillReporter.Forms.Views.Main
{
    [MvxMasterDetailPagePresentation(MasterDetailPosition.Master)]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MenuPage : MvxContentPage<MenuViewModel>
    {
        public MenuPage()
        {
            // Builds the controls declared in the page's XAML; without this call the page has no
            // content.
            InitializeComponent();
        }
    }
}
