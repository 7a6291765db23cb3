/*
 * Code-behind for a popup page bound to UpdateAppViewModel, marked with MvxPopUpPage, with its
 * XAML compiled at build time.
 */
using SkillReporter.Core.Presentation.Dialogs.UpdateApp;
using SkillReporter.Forms.Presenters.Attributes;
using SkillReporter.Forms.Views.Base;
using Xamarin.Forms.Xaml;

namespace SkillReporter.Forms.Views.Dialogs
{
    [MvxPopUpPage]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UpdateAppView : BasePopupPage<UpdateAppViewModel>
    {
        public UpdateAppView()
        {
            // Builds the XAML-defined layout; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
