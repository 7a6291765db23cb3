using SkillReporter.Core.Presentation.Dialogs;
using SkillReporter.Forms.Presenters.Attributes;
using SkillReporter.Forms.Views.Base;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SkillReporter.Forms.Views.Dialogs
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [MvxPopUpPage]
    public partial class ScenarioConfigView : BasePopupPage<ScenarioConfigViewModel>
    {
        /// <summary>
        /// Code-behind for the scenario setup popup; the generic argument ties this page to
        /// ScenarioConfigViewModel as its binding context.
        /// </summary>
        public ScenarioConfigView()
        {
            // Builds the XAML-declared layout, which XamlCompilation compiles ahead of time.
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }
    }
}
