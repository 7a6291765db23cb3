/*
 * Xamarin.Forms page bound to HelpViewModel, which MvvmCross shows as the master-detail detail
 * pane without adding it to navigation history.
 */
using MvvmCross.Forms.Presenters.Attributes;
using SkillReporter.Core.Presentation.ViewModels;
using SkillReporter.Forms.Views.Base;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SkillReporter.Forms.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [MvxMasterDetailPagePresentation(Position = MasterDetailPosition.Detail, NoHistory = true)]
    public partial class HelpPage : BaseContentPage<HelpViewModel>
	{
	    public HelpPage()
	    {
	        // Builds the compiled XAML layout; named elements exist only after this call.
	        InitializeComponent();
	    }
	}
}
