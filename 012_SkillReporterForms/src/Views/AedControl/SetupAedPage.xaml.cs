/*
 * Modal page for setting up an AED: whenever its binding context changes, it fills MultiView with
 * seven step views, each bound to the page's ViewModel, in a fixed order ending with
 * SuccessSetupView.
 */
using MvvmCross.Forms.Presenters.Attributes;
using SkillReporter.Core.Presentation.ViewModels.AedControl;
using SkillReporter.Forms.Components;
using SkillReporter.Forms.Components.SetupAed;
using SkillReporter.Forms.Views.Base;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SkillReporter.Forms.Views.AedControl
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [MvxModalPresentation]
    public partial class SetupAedPage : BaseContentPage<SetupAedViewModel>
    {
        public SetupAedPage()
        {
            // Creates the XAML-declared elements, including MultiView, which
            // OnBindingContextChanged then writes to.
            InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            // A new set of view instances replaces the previous one on every binding context
            // change.
            MultiView.ItemSource = new View[]
            {
                new TurnOnAedView(){BindingContext=ViewModel},
                new SearchAedDevicesView(){BindingContext=ViewModel},
                new UpdateAedFirmwareView(){BindingContext=ViewModel},
                new RenameAedDeviceView(){BindingContext=ViewModel},
                new LanguageConfigView(){BindingContext=ViewModel},
                new PlayAedSoundView(){BindingContext=ViewModel },
                new SuccessSetupView(){BindingContext=ViewModel},
            };
            base.OnBindingContextChanged();
        }
    }
}
