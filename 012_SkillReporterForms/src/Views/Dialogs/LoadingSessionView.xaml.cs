/*
 * Shows a popup page for LoadingSessionViewModel, with its XAML compiled at build time and marked
 * for popup presentation.
 */
using System.CodeDom.Compiler;
using SkillReporter.Core.Presentation.Dialogs;
using SkillReporter.Forms.Presenters.Attributes;
using SkillReporter.Forms.Views.Base;
using Xamarin.Forms.Xaml;

namespace SkillReporter.Forms.Views.Dialogs
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [MvxPopUpPage]
    public partial class LoadingSessionView : BasePopupPage<LoadingSessionViewModel>
    {
        public LoadingSessionView()
        {
            // Builds the controls declared in the paired XAML, so they do not exist before this
            // call.
            InitializeComponent();
        }
    }
}
