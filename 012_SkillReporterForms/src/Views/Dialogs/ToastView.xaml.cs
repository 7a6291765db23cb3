/*
 * Toast popup page bound to ToastViewModel, marked for popup presentation, with its XAML compiled
 * at build time.
 */
using SkillReporter.Core.Presentation.Dialogs;
using SkillReporter.Forms.Presenters.Attributes;
using SkillReporter.Forms.Views.Base;
using Xamarin.Forms.Xaml;

namespace SkillReporter.Forms.Views.Dialogs
{

    [XamlCompilation(XamlCompilationOptions.Compile)]
    [MvxPopUpPage]
    public partial class ToastView : BasePopupPage<ToastViewModel>
    {

        public ToastView()
        {
            // Builds the XAML-defined layout; named elements from the markup are null until this
            // runs.
            InitializeComponent();
        }
    }
}
