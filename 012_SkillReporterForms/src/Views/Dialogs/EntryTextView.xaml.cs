/*
 * Shows a popup page bound to EntryTextViewModel and moves keyboard focus into its name entry
 * field each time the page appears.
 */
using SkillReporter.Forms.Presenters.Attributes;
using SkillReporter.Forms.Views.Base;
using SkillReporter.Core.Presentation.Dialogs;
using Xamarin.Forms.Xaml;

namespace SkillReporter.Forms.Views.Dialogs
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [MvxPopUpPage]
    public partial class EntryTextView : BasePopupPage<EntryTextViewModel>
    {
        public EntryTextView()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Runs after the base appearing logic, using the NameEntry control created from the
            // XAML by InitializeComponent in the constructor.
            NameEntry.Focus();
        }
    }
}
