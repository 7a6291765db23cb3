/*
 * Drives the dialog that introduces AED setup. Prepare stores the flag from the navigation
 * parameter. The Next command records an analytics click, closes this dialog and then opens the
 * setup screen with that same flag. Prepare has to run before Next; otherwise the flag keeps its
 * default of false.
 */
using MvvmCross.Commands;
using SkillReporter.Core.Models.Devices.Aed;
using SkillReporter.Core.Presentation.ViewModels.Base;
using SkillReporter.Core.Presentation.Navigation.Parameters;
using SkillReporter.Core.Presentation.Navigation.Results;
using SkillReporter.Core.Services.Analytics;
using SkillReporter.Core.Services.Manikins;
using SkillReporter.Core.Infrastructure;
using System.Threading.Tasks;

namespace SkillReporter.Core.Presentation.ViewModels.AedControl.Setup
{
    public class StartSetupAedViewModel : BaseDialogViewModel<SetupAedParameter, DialogResult>
    {
        private readonly IManikinsService manikinsService;
        /// <summary>
        /// Copied from the parameter in Prepare and passed unchanged to the setup navigation.
        /// </summary>
        private bool isFromOnlyAedControl;

        public override string AnalyticsTitle => "Start Setup AED";

        public MvxAsyncCommand NextCommand { get; } 

        public StartSetupAedViewModel(
           IManikinsService manikinsService
        )
        {
            this.manikinsService = manikinsService;
            NextCommand = new MvxAsyncCommand(OnNextAsync);
        }

        public override void Prepare(SetupAedParameter parameter)
        {
            isFromOnlyAedControl = parameter.IsFromOnlyAedControl;
        }

        private async Task OnNextAsync()
        {
            AnalyticProvider.TrackEvent(AnalyticsTitle, Zalrevel.Events.Models.Enums.InteractionType.Click, "Next", Zalrevel.Events.Models.Enums.EventType.Page);

            // GoBack is awaited first, so this dialog is dismissed before navigation to the setup
            // screen begins.
            await GoBack.ExecuteAsync();
            await NavigationService.NavigateSetupAedAsync(isFromOnlyAedControl);
        }
    }
}
