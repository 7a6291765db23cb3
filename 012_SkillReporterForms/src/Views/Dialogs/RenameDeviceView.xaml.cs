/*
 * Pop-up page for RenameDeviceViewModel that builds its compiled XAML layout and moves keyboard
 * focus to the name entry whenever it appears.
 */
namespace SkillReporter.Forms.Views.Dialogs
{
	using Xamarin.Forms.Xaml;

	[XamlCompilation(XamlCompilationOptions.Compile)]
	[global::SkillReporter.Forms.Presenters.Attributes.MvxPopUpPage]
	public partial class RenameDeviceView : global::SkillReporter.Forms.Views.Base.BasePopupPage<SkillReporter.Core.Presentation.Dialogs.RenameDeviceViewModel>
	{
		public RenameDeviceView ()
		{
			// Creates the XAML-declared controls, including NameEntry, which OnAppearing later
			// uses.
			this.InitializeComponent ();
		}
		
		protected override void OnAppearing()
		{
			base.OnAppearing();
			NameEntry.Focus();
		}
	}
}
