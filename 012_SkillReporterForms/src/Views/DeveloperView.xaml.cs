/*
 * Code-behind for the developer page: a content page bound to DeveloperViewModel, which MvvmCross
 * shows in the detail area of a master-detail page with NoHistory set.
 */
using MvvmCross.Forms.Presenters.Attributes;

using Xamarin.Forms.Xaml;

using SkillReporter.Forms.Views.Base;
using SkillReporter.Core.Presentation.ViewModels;

namespace SkillReporter.Forms.Views
{
    using PresentationMode = MvvmCross.Forms.Presenters.Attributes.MasterDetailPosition;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    [MvxMasterDetailPagePresentation(PresentationMode.Detail, NoHistory = true)]
    public partial class DeveloperView :
        BaseContentPage<
            DeveloperViewModel>
    {
        #region construction

        public DeveloperView()
        {
            // Builds the controls declared in the compiled XAML, so they exist only after this
            // call returns.
            InitializeComponent();
        }
        #endregion
    }
}
