/*
 * Xamarin.Forms page for PlayersViewModel, shown modally by MvvmCross without animation, with its
 * layout from compiled XAML.
 */
using MvvmCross.Forms.Presenters.Attributes;
using SkillReporter.Forms.Views.Base;
using SkillReporter.Core.Presentation.ViewModels.Race;
using Xamarin.Forms.Xaml;

namespace SkillReporter.Forms.Views.Race
{
	[MvxModalPresentation(Animated = false)]
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PlayersPage : BaseContentPage<PlayersViewModel>
	{
		public PlayersPage()
		{
			// Builds the XAML-declared controls; they are unavailable before this call.
			InitializeComponent();
		}
	}
}
