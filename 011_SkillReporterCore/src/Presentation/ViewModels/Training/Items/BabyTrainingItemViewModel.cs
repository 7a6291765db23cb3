/*
 * Wraps one manikin device as a list item with a display title, a low-battery flag, a cry command
 * passed in by the owner and a rename command. The title starts as the manikin's name. Renaming
 * asks the user for text through the dialog service and replaces the title when the entry is not
 * blank. Errors during renaming are reported to AsyncErrorHandler and then rethrown.
 */
using System;
using System.Threading.Tasks;

using MvvmCross.Commands;

using SkillReporter.Core.Infrastructure;
using SkillReporter.Core.Services.Analytics;
using SkillReporter.Core.Models.Enums;
using SkillReporter.Core.Services.Dialogs;
using SkillReporter.Core.Models.Devices;
using SkillReporter.Core.Services.Settings;
using SkillReporter.Core.Presentation.Localization;
using SkillReporter.Core.Models.Devices.Manikins;
using SkillReporter.Core.Presentation.ViewModels.Base.Items;

namespace SkillReporter.Core.Presentation.ViewModels.Training.Items
{
    public class BabyTrainingItemViewModel : BaseItemViewModel
    {
        private string _title;

        private readonly ISettingService _settingService;
        private readonly IDialogService _dialogService;

        private MvxAsyncCommand _renameMinikinCommand;
        
#pragma warning disable 1591
        public ManikinDevice Manikin { get; }
        
        public string Title
        {
            get => _title;
            set
            {
                // Ordinal comparison means a change in letter case alone, such as "Baby" to
                // "baby", still counts as a new value and updates the title.
                if (string.Equals(_title, value, StringComparison.Ordinal)) return;

                SetProperty(ref _title, value);
            }
        }

        /// <summary>
        /// True only for DeviceBatteryState.Critical. The value is read from Manikin each time, and
        /// this class raises no change notification for it.
        /// </summary>
        public bool IsLowBattery => Manikin.BatteryState == DeviceBatteryState.Critical;
        
        /// <summary>
        /// Supplied by the constructor and only exposed here, since this class never executes it.
        /// </summary>
        public MvxAsyncCommand<ManikinDevice> CryCommand { get; }
        
        public MvxAsyncCommand RenameMinikinCommand
        {
            get => _renameMinikinCommand;
            set
            {
                // Assigning an equal command returns early, so no property change is raised.
                if (Equals(_renameMinikinCommand, value)) return;
                _renameMinikinCommand = value;
                RaisePropertyChanged(() => RenameMinikinCommand);
            }
        }
#pragma warning restore 1591

        /// <inheritdoc />
        public BabyTrainingItemViewModel(ManikinDevice manikin, MvxAsyncCommand<ManikinDevice> cryCommand, ISettingService settingService, IDialogService dialogService)
        {
            Manikin = manikin;
            CryCommand = cryCommand;
            // Reads Manikin.Name without a null check, so the manikin passed in must not be null.
            Title = Manikin.Name;
            _settingService = settingService;
            _dialogService = dialogService;
            
            // Assigned through the setter, so bindings get a change notification for
            // RenameMinikinCommand during construction.
            RenameMinikinCommand = new MvxAsyncCommand(OnRenameManikinAsync);
        }

        private async Task OnRenameManikinAsync()
        {
            try
            {
                AnalyticProvider.TrackEvent("Choking Baby View", Zalrevel.Events.Models.Enums.InteractionType.ButtonClicked, "Rename button");

                // The dialog is pre-filled with Manikin.Name rather than Title, so a second rename
                // shows the device's name again and not the earlier custom title.
                var customName = await _dialogService.ShowEntryAsync(Resources.DialogView_CustomName_Title, Resources.DialogView_CustomName_Message, Manikin?.Name, Resources.DialogView_CustomName_Placeholder, AlertObjectViewType.None);
                // A null, empty or whitespace-only entry such as "   " leaves Title unchanged.
                if (string.IsNullOrWhiteSpace(customName)) return;

                // Only Title changes here, and Manikin.Name keeps its old value.
                Title = customName;
            }
            catch (Exception e)
            {
                AsyncErrorHandler.HandleException(e);
                // Rethrown after reporting, so whoever awaits the command still sees the failure.
                throw;
            }
        }
    }
}
