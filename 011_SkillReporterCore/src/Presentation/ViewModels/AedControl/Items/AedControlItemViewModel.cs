/*
 * Presents one AED as a selectable item in the AED control list. Its child mode, automation,
 * metronome, language and scenario values are set once at construction from the settings the
 * device advertises over BLE. Each setter raises change notifications only when the value actually
 * changes. The toggle command either stops at a dialog while the AED is unconfigured or flips
 * IsSelected, which raises IsSelectedChanged for whoever listens to the item. RefreshUI
 * re-announces the properties that are read live from the device.
 */
using AutoMapper;
using MvvmCross.Commands;
using SkillReporter.Core.Models.Devices.Aed;
using System;
using System.Threading.Tasks;
using SkillReporter.Core.Presentation.ViewModels.Base.Items;
using SkillReporter.Core.Services.Manikins.Aed;
using SkillReporter.Core.Infrastructure;
using SkillReporter.Core.Presentation.Localization;
using SkillReporter.Core.Models.Enums;
using SkillReporter.Core.Services.Dialogs;
using Zalrevel.Ble.Commands.Broadcaster;
using SkillReporter.Core.Presentation.ViewModels.AedControl.Setup;
using SkillReporter.Core.Services.Analytics;
using SkillReporter.Core.Infrastructure.Extensions;
using SkillReporter.Core.Services.Runtime;
using SkillReporter.Core.Services.Settings;

namespace SkillReporter.Core.Presentation.ViewModels.AedControl.Items
{
    public class AedControlItemViewModel : BaseItemViewModel
    {
        private readonly IAedBroadcasteService aedBroadcasteService;
        private readonly IDialogService dialogService;
        private readonly IRuntimeValuesService runtimeValuesService;
        private readonly ISettingService settingService;

        private bool isSelected;
        private bool isChildModeEnable;
        private bool isFullyAutomated;
        private bool isMetronomeEnable;
        private AedLanguagesType language;
        private AedScenarioType scenario;
        /// <summary>
        /// Raised only when IsSelected really changes, after SetProperty has stored the new value,
        /// so listeners read the updated state.
        /// </summary>
        public event EventHandler IsSelectedChanged;

        public AedDevice Aed { get; }
        /// <summary>
        /// Built from the device name on every read, so a renamed device shows in the view only
        /// after RefreshUI announces the change.
        /// </summary>
        public string Title => $"AED {Aed.Name}";

        public bool IsSelected
        {
            get => isSelected;
            set
            {
                // The equality check returns early, and SetProperty's true result then gates the
                // event, so it fires once per actual change.
                if (isSelected == value)
                    return;

                if (SetProperty(ref isSelected, value))
                    IsSelectedChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public bool IsChildModeEnable
        {
            get => isChildModeEnable;
            set
            {
                if (isChildModeEnable == value)
                    return;

                SetProperty(ref isChildModeEnable, value);
            }
        }

        public bool IsFullyAutomated
        {
            get => isFullyAutomated;
            set
            {
                if (isFullyAutomated == value)
                    return;

                SetProperty(ref isFullyAutomated, value);
            }
        }

        public bool IsMetronomeEnable
        {
            get => isMetronomeEnable;
            set
            {
                if (isMetronomeEnable == value)
                    return;

                SetProperty(ref isMetronomeEnable, value);
            }
        }

        public AedLanguagesType Language
        {
            get => language;
            set
            {
                if (language == value)
                    return;

                SetProperty(ref language, value);
                // LanguageText is derived from Language and has no setter of its own, so its
                // change must be announced here for bound views to show the new short label.
                RaisePropertyChanged(nameof(LanguageText));
            }
        }
        public string LanguageText => Language.ToShortResources();

        public AedScenarioType Scenario
        {
            get => scenario;
            set
            {
                if (scenario == value)
                    return;

                if (SetProperty(ref scenario, value))
                    RaisePropertyChanged(nameof(ScenarioIndex));
            }
        }

        /// <summary>
        /// The scenario enum as an integer; for example, an advertised index of 2 cast to
        /// AedScenarioType in InitializeData reads back here as 2. The Scenario setter announces
        /// its change.
        /// </summary>
        public int ScenarioIndex => (int)Scenario;

        public bool IsBatteryLow => Aed.IsBatteryLow;
        /// <summary>
        /// Fixed at construction; nothing in this class changes it.
        /// </summary>
        public bool IsOnlyAed { get; }
        public bool IsAedConfigured => Aed.IsConfigured;
        public MvxAsyncCommand ToggleCommand { get; }

        public AedControlItemViewModel(
            IAedBroadcasteService aedBroadcasteService,
            IDialogService dialogService,
            IRuntimeValuesService runtimeValuesService,
            ISettingService settingService,
            AedDevice aed,
            bool isOnlyAed
        )
        {
            this.aedBroadcasteService = aedBroadcasteService;
            this.dialogService = dialogService;
            this.runtimeValuesService = runtimeValuesService;
            this.settingService = settingService;
            Aed = aed;
            IsOnlyAed = isOnlyAed;
            ToggleCommand = new MvxAsyncCommand(OnToggleAsync);
            // Must run after Aed is assigned, because every value it reads comes from
            // Aed.BleDevice.
            InitializeData();
        }

        /// <summary>
        /// Title and IsAedConfigured are read live from Aed, so call this after the device's name
        /// or configuration changes to push the new values to the view.
        /// </summary>
        public void RefreshUI()
        {
            RaisePropertyChanged(nameof(Title));
            RaisePropertyChanged(nameof(IsAedConfigured));
        }

        private void InitializeData()
        {
            // These go through the setters, so a value equal to the field default raises no
            // notification.
            IsChildModeEnable = Aed.BleDevice.AdvertisedAedInfo.IsChildModeEnabled;
            IsFullyAutomated = Aed.BleDevice.AdvertisedAedInfo.IsAedModeFullyAutomatic;
            IsMetronomeEnable = Aed.BleDevice.AdvertisedAedInfo.IsMetronomeEnabledDuringCpr;

            // The advertised numeric language id is first cast to the broadcast command parameter
            // enum, then mapped to the app's language type by the ToLanguage extension.
            Language = ((IAedBroadcastPayloadBuilder.EAedCommandParameters)Aed.BleDevice.AdvertisedAedInfo.AudioLanguageId).ToLanguage();
            Scenario = (AedScenarioType)Aed.BleDevice.AdvertisedAedInfo.CurrentScenarioIndex;
        }

        private async Task OnToggleAsync()
        {
            // Tracked before any check, so every tap is recorded, including taps stopped by the
            // dialogs below.
            AnalyticProvider.TrackEvent("Aed Control", Zalrevel.Events.Models.Enums.InteractionType.Toggle, "Toggle AED", Zalrevel.Events.Models.Enums.EventType.Page);

            if (!IsAedConfigured)
            {
                // During a running session setup is not offered; the user only gets a warning
                // built by filling "AED Trainer" into the mask resource.
                if (runtimeValuesService.IsSessionStarted)
                {
                    var message = string.Format(Resources.Dialog_Ignore_Setup_Aed_Mask, "AED Trainer");
                    await dialogService.ShowInfoAsync(Resources.Warning, message, Resources.Okay, AlertType.Confirm);
                    return;
                }

                // Outside a session the setup dialog opens instead; in both branches the selection
                // stays unchanged.
                await dialogService.ShowStartSetupAedAsync(false);
                return;
            }

            // Reached only for a configured AED; the setter then raises IsSelectedChanged.
            IsSelected = !IsSelected;
        }
    }
}
