/*
 * Base class for screens that choose a language for a group of AED devices. Prepare stores the
 * devices passed in by navigation, and Initialize lets the subclass fill ItemSource before base
 * initialization runs. SetLanguageAsync then sends the subclass's SelectedLanguage to each stored
 * device in turn and completes the close result with that language.
 */
using System.Threading.Tasks;
using System.Collections.Generic;

using MvvmCross.ViewModels;

using SkillReporter.Core.Infrastructure;
using SkillReporter.Core.Models.Devices.Aed;
using SkillReporter.Core.Services.Manikins.Aed;
using SkillReporter.Core.Presentation.Navigation.Results;
using SkillReporter.Core.Presentation.Navigation.Parameters;
using SkillReporter.Core.Presentation.ViewModels.AedControl.Items;

namespace SkillReporter.Core.Presentation.ViewModels.Base
{
    public abstract class BaseAedLanguageViewModel : BaseViewModel<LanguageConfigParameter, LanguageConfigResult>
    {
        public abstract LanguageItemViewModel SelectedLanguage { get; set; }

        public MvxObservableCollection<LanguageItemViewModel> ItemSource { get; } = new MvxObservableCollection<LanguageItemViewModel>();

        protected List<AedDevice> AedDevices { get; } = new List<AedDevice>();

        protected IAedBroadcasteService AedBroadcasteService { get; }

        public BaseAedLanguageViewModel(IAedBroadcasteService aedBroadcasteService)
        {
            AedBroadcasteService = aedBroadcasteService;
        }

        public override Task Initialize()
        {
            InitializeItemSources();
            return base.Initialize();
        }

        public override void Prepare(LanguageConfigParameter parameter)
        {
            // AddRange appends, so each Prepare call adds to any devices already held rather than
            // replacing them.
            AedDevices.AddRange(parameter.AedDevices);
        }

        protected async Task SetLanguageAsync()
        {
            try
            {
                IsBusy = true;

                // Devices are updated one at a time; if any call throws, later devices are not
                // updated and no result is set, though IsBusy is still cleared.
                foreach (AedDevice device in AedDevices)
                    await AedBroadcasteService.SetLanguageAsync(device, SelectedLanguage.Language);

                // The ?. skips completion when no close source exists, and TrySetResult does not
                // throw if a result was already set.
                CloseCompletionSource?.TrySetResult(new LanguageConfigResult(SelectedLanguage.Language));
            }
            finally
            {
                IsBusy = false;
            }
        }

        protected abstract void InitializeItemSources();
    }
}
