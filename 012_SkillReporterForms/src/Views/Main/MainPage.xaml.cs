/*
 * Bound to MainViewModel as an MvvmCross master-detail page presented as the master without a
 * navigation wrapper or history; on its first appearance it asks the view model to show the menu
 * view model.
 */
using MvvmCross.Forms.Presenters.Attributes;
using MvvmCross.Forms.Views;
using SkillReporter.Core.Presentation.ViewModels.Main;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace SkillReporter.Forms.Views.Main
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [MvxMasterDetailPagePresentation(MasterDetailPosition.Master, WrapInNavigationPage = false, NoHistory = true, Icon = "menu")]
    // ReSharper disable once RedundantExtendsListEntry
    public partial class MainPage : MvxMasterDetailPage<MainViewModel>
    {
        /// <summary>
        /// Cleared on first appearance so the menu command runs once, not each time the page
        /// reappears.
        /// </summary>
        private bool firstTime = true;

        public MainPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            if (firstTime)
            {
                // When ViewModel is null the command is skipped, and the flag is still cleared, so
                // later appearances do not retry it.
                ViewModel?.ShowMenuViewModelCommand.Execute(null);
                firstTime = false;
            }
            base.OnAppearing();
        }
    }
}
