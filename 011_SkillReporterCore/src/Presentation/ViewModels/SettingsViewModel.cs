/*
 * Backs the settings screen. It keeps working copies of the adult, child and baby manikin settings
 * and the other preferences read from SettingService, lets the view edit them, and writes them
 * back on save. Choosing a guideline loads that guideline's preset settings, or copies of the
 * saved ones for Custom. The chest-compression target then decides the child and baby CPR values.
 * Nearly every setter ends in CheckChanges, which compares the working values with SettingService
 * to drive HasChanges, and a MenuOpenedMessage with unsaved edits asks the user to save or
 * discard. Initialize must run before binding because it fills the spinner sources and loads the
 * settings objects the getters read.
 */
using Acr.UserDialogs;
using AutoMapper;
using MvvmCross.Commands;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using Newtonsoft.Json;
using SkillReporter.Core.Models.Devices.Manikins;
using System;
using System.Linq;
using System.Threading.Tasks;
using SkillReporter.Core.Infrastructure;
using SkillReporter.Core.Infrastructure.Extensions;
using SkillReporter.Core.Infrastructure.Helpers;
using SkillReporter.Core.Infrastructure.Messages;
using SkillReporter.Core.Models.Devices;
using SkillReporter.Core.Models.Enums;
using SkillReporter.Core.Presentation.ViewModels.Base;
using SkillReporter.Core.Services.Analytics;
using SkillReporter.Core.Services.Database;
using SkillReporter.Core.Services.Dialogs;
using SkillReporter.Core.Services.EnvironmentConfiguration;
using SkillReporter.Core.Services.Runtime;
using SkillReporter.Core.Constants;
using SkillReporter.Core.Models;
using SkillReporter.Core.Presentation.Localization;

namespace SkillReporter.Core.Presentation.ViewModels
{
    /// <summary>
    /// SettingService, AnalyticProvider, Messenger and IsBusy are not declared here. SettingService
    /// holds the saved preferences, and this class only holds edits until OnSaveDataAsync copies
    /// them back.
    /// </summary>
    public class SettingsViewModel : BaseViewModel
    {
        /// <summary>
        /// Millimetres in one inch. StepValue divides it by ten, so the step is 2.54 when the units
        /// are not millimetres.
        /// </summary>
        private const double MmPerInch = 25.4;

        private readonly IDialogService dialogService;

        private readonly ICrashAnalyticsService analyticsService;

        private readonly IRuntimeValuesService runtimeValuesService;

        private readonly IEnvironmentConfigurationService configurationService;

        private readonly IDatabaseService databaseService;

        private DepthUnits selectedDepthUnits;

        private GuidelineType selectedGuideline;

        private ChestCompressionTargetType selectedChestCompressionTargetType;

        private ManikinType selectedManikinType;

        private bool hasHandPositionFeedbackTurnOn;

        /// <summary>
        /// Set by CheckChanges and cleared after initialization, save or discard.
        /// OnMenuOpenedMessage only prompts while it is true.
        /// </summary>
        private bool hasChanges;

        private bool hasPreVentilationEnabled;

        /// <summary>
        /// The pre-ventilation switch that is saved and compared. Its sibling
        /// hasPreVentilationEnabled is set to true on every path and CheckChanges ignores it.
        /// </summary>
        private bool hasPreVentilationTurnedOn;

        /// <summary>
        /// These three hold either a guideline's preset settings or copies of SettingService's settings,
        /// depending on the selected guideline. Many getters below dereference them without a null
        /// check, so they must be assigned before the view binds.
        /// </summary>
        private ManikinSettingData adultSetting = null;

        private ManikinSettingData childSetting = null;

        private ManikinSettingData babySetting = null;

        /// <summary>
        /// Kept so Unsubscribe can release the MenuOpenedMessage subscription. It is null while not
        /// subscribed.
        /// </summary>
        private MvxSubscriptionToken menuOpenedMessageToken;

        private SpinnerModel chestCompressionTargetSpinnerModel;

        private SpinnerModel sessionStartTypeSpinnerModel;

        private SpinnerModel adultCprSpinnerModel;

        private SpinnerModel childCprSpinnerModel;

        private SpinnerModel babyCprSpinnerModel;

        /// <summary>
        /// Written only by the SessionStartTypeSpinnerModel setter. It has no public property of
        /// its own and reaches SettingService on save.
        /// </summary>
        private SessionStartType sessionStartType;

        private string title = SkillReporter.Core.Presentation.Localization.Resources.SettingsView_Title;

        public override string Title
        {
        get { return title; }
        set
            {
                // The ordinal comparison skips the notification when the text is unchanged.
                if (string.Equals(title, value, StringComparison.Ordinal))
                {
                    return;
                }

                title = value;
                RaisePropertyChanged(nameof(Title));
            }
        }

        /// <summary>
        /// A fixed label passed as the first argument of every TrackEvent call in this class.
        /// </summary>
        public override string AnalyticsTitle => "Settings View";

        /// <summary>
        /// Neither compared in CheckChanges nor written on save, so picking a manikin type never
        /// marks the screen as changed.
        /// </summary>
        public ManikinType SelectedManikinType
        {
            get
            {
                return selectedManikinType;
            }

            set
            {
                if (selectedManikinType == value)
                {
                    return;
                }

                SetProperty(ref selectedManikinType, value);
            }
        }

        /// <summary>
        /// The increment for depth inputs: 1 in millimetres, otherwise 25.4 / 10 = 2.54, one tenth
        /// of an inch.
        /// </summary>
        public double StepValue => SelectedDepthUnits == DepthUnits.Millimeters ? 1 : MmPerInch / 10;

        /// <summary>
        /// Paired with StepValue: whole numbers for millimetres, one decimal otherwise, so a value
        /// of 2.54 shows as 2.5.
        /// </summary>
        public string TextFormat => SelectedDepthUnits == DepthUnits.Millimeters ? "F0" : "F1";

        public DepthUnits SelectedDepthUnits
        {
            get
            {
                return selectedDepthUnits;
            }

            set
            {
                if (selectedDepthUnits == value)
                {
                    return;
                }

                SetProperty(ref selectedDepthUnits, value);
                // StepValue, TextFormat and the two titles are computed properties, so they are
                // announced by hand once the units change.
                RaisePropertyChanged(nameof(StepValue));
                RaisePropertyChanged(nameof(TextFormat));
                RaisePropertyChanged(nameof(MinCompressionTitle));
                RaisePropertyChanged(nameof(MaxCompressionTitle));

                CheckChanges();
            }
        }

        public GuidelineType SelectedGuideline
        {
            get
            {
                return selectedGuideline;
            }

            set
            {
                if (selectedGuideline == value)
                {
                    return;
                }

                // SelectedGuidelineChanged runs only on a real change. It swaps in the settings
                // objects for the new guideline and refreshes every bound property.
                if (SetProperty(ref selectedGuideline, value))
                {
                    SelectedGuidelineChanged(value);
                }

                // IsChangeAvailable is derived from the guideline, so it is refreshed here.
                RaisePropertyChanged(nameof(IsChangeAvailable));
            }
        }

        public SpinnerModel ChestCompressionTargetSpinnerModel
        {
            get
            {
                return chestCompressionTargetSpinnerModel;
            }

            set
            {
                if (Equals(chestCompressionTargetSpinnerModel, value))
                {
                    return;
                }

                if (SetProperty(ref chestCompressionTargetSpinnerModel, value))
                {
                    // The value must be a non-null item from ChestCompressionTargetItemSource,
                    // because its EnumValue is read. The enum setter then runs CheckChanges and
                    // the CPR update.
                    SelectedChestCompressionTargetType = (ChestCompressionTargetType)value.EnumValue;
                }
            }
        }

        public SpinnerModel SessionStartTypeSpinnerModel
        {
            get
            {
                return sessionStartTypeSpinnerModel;
            }

            set
            {
                if (Equals(sessionStartTypeSpinnerModel, value))
                {
                    return;
                }

                SetProperty(ref sessionStartTypeSpinnerModel, value);
                // Only the enum is kept for CheckChanges and saving. As with the other spinner
                // setters, the item must not be null.
                sessionStartType = (SessionStartType)value.EnumValue;
                CheckChanges();
            }
        }

        public ChestCompressionTargetType SelectedChestCompressionTargetType
        {
            get
            {
                return selectedChestCompressionTargetType;
            }

            set
            {
                if (selectedChestCompressionTargetType == value)
                {
                    return;
                }

                if (SetProperty(ref selectedChestCompressionTargetType, value))
                {
                    // CheckChanges runs before the CPR update, and the CPR spinner assignments
                    // inside UpdateChestCompressionTargetType run it again through the Cpr
                    // setters. Example: with Aha and TwoRescuers, child and baby CPR become
                    // To15_2.
                    CheckChanges();

                    UpdateChestCompressionTargetType();
                }
            }
        }

        public bool HasHandPositionFeedbackTurnOn
        {
            get
            {
                return hasHandPositionFeedbackTurnOn;
            }

            set
            {
                if (hasHandPositionFeedbackTurnOn == value)
                {
                    return;
                }

                SetProperty(ref hasHandPositionFeedbackTurnOn, value);
                CheckChanges();
            }
        }

        /// <summary>
        /// This setter does not call CheckChanges. The value is not saved and is set to true by
        /// InitializeUserPreferenceData and by every guideline branch.
        /// </summary>
        public bool HasPreVentilationEnabled
        {
            get
            {
                return hasPreVentilationEnabled;
            }

            set
            {
                if (hasPreVentilationEnabled == value)
                {
                    return;
                }

                SetProperty(ref hasPreVentilationEnabled, value);
            }
        }

        public bool HasPreVentilationTurnedOn
        {
            get
            {
                return hasPreVentilationTurnedOn;
            }

            set
            {
                if (hasPreVentilationTurnedOn == value)
                {
                    return;
                }

                if (SetProperty(ref hasPreVentilationTurnedOn, value))
                {
                    CheckChanges();
                }
            }
        }

        /// <summary>
        /// Only CheckChanges, save, discard and initialization assign this.
        /// </summary>
        public bool HasChanges
        {
            get
            {
                return hasChanges;
            }

            set
            {
                if (hasChanges == value)
                {
                    return;
                }

                SetProperty(ref hasChanges, value);
            }
        }

        /// <summary>
        /// Fixed bounds for the depth, volume and rate inputs. They do not change with
        /// SelectedDepthUnits.
        /// </summary>
        public float MaxCompressionDepthValue => 70f;

        public float MinCompressionDepthValue => 11f;

        public float MaxVentilationVolumeValue => 700f;

        /// <summary>
        /// The minimum ventilation volume differs per group: 7 for baby, 50 for child and 150 for
        /// adult, each up to MaxVentilationVolumeValue.
        /// </summary>
        public float MinVentilationVolumeBabyValue => 7f;

        public float MinVentilationVolumeChildValue => 50f;

        public float MinVentilationVolumeAdultValue => 150f;

        public float MaxCompressionRate => 130f;

        public float MinCompressionRate => 90f;

        /// <summary>
        /// Both titles are fixed localized strings. They are re-raised on a unit change but do not
        /// depend on the units.
        /// </summary>
        public string MinCompressionTitle => SkillReporter.Core.Presentation.Localization.Resources.SettingsView_Min_Compression;

        public string MaxCompressionTitle => SkillReporter.Core.Presentation.Localization.Resources.SettingsView_Max_Compression;

        /// <summary>
        /// Only the Custom guideline counts as editable. OnShowDisableEditingDialogAsync shows its
        /// dialog only when this is false and the user is not free.
        /// </summary>
        public bool IsChangeAvailable => SelectedGuideline == GuidelineType.Custom;

        /// <summary>
        /// A stored SettingService.IsFreeUser wins. When it is null, the subscription version
        /// decides, and only FreeNoLogin or FreeWithLogin count as free.
        /// </summary>
        public bool IsFreeUser => SettingService.IsFreeUser ?? (configurationService.Configuration.SubscriptionVersion == SubscriptionVersion.FreeNoLogin || configurationService.Configuration.SubscriptionVersion == SubscriptionVersion.FreeWithLogin);

        public bool IsRQIUser => configurationService.Configuration.IsRQI;

        /// <summary>
        /// Getters without setters change only when the whole settings object is swapped, which is
        /// why SelectedGuidelineChanged and DiscardChanges raise all properties.
        /// </summary>
        public double AdultCompressionDepthFrom => adultSetting.CompressionDepthFrom;

        public double AdultCompressionDepthTo
        {
            get
            {
                return adultSetting.CompressionDepthTo;
            }

            set
            {
                if (AdultCompressionDepthTo == value)
                {
                    return;
                }

                if (adultSetting != null && value != adultSetting.CompressionDepthTo)
                {
                    // The edit goes into the working copy only. SettingService keeps the saved
                    // value until OnSaveDataAsync, so CheckChanges sees the difference.
                    adultSetting.CompressionDepthTo = value;
                    RaisePropertyChanged(nameof(AdultCompressionDepthTo));
                    CheckChanges();
                }
            }
        }

        public double AdultVentilationVolumeFrom => adultSetting.VentilationVolumeFrom;

        public double AdultVentilationVolumeTo => adultSetting.VentilationVolumeTo;

        public double AdultLowerCompressionRate => adultSetting.LowerCompressionRate;

        public double AdultUpperCompressionRate => adultSetting.UpperCompressionRate;

        public bool AdultHasTooDeepCompressionsTurnOn
        {
            get
            {
                return adultSetting.HasTooDeepCompressionsTurnOn;
            }

            set
            {
                if (AdultHasTooDeepCompressionsTurnOn == value)
                {
                    return;
                }

                if (adultSetting != null && value != adultSetting?.HasTooDeepCompressionsTurnOn)
                {
                    // Same pattern as AdultCompressionDepthTo: write the working copy, notify,
                    // then recompute HasChanges.
                    adultSetting.HasTooDeepCompressionsTurnOn = value;
                    RaisePropertyChanged(nameof(AdultHasTooDeepCompressionsTurnOn));
                    CheckChanges();
                }
            }
        }

        public SpinnerModel AdultCprSpinnerModel
        {
            get
            {
                return adultCprSpinnerModel;
            }

            set
            {
                if (Equals(adultCprSpinnerModel, value))
                {
                    return;
                }

                SetProperty(ref adultCprSpinnerModel, value);
                // Selecting a spinner item writes its CprType into adultSetting through
                // AdultCprType, which then runs CheckChanges.
                AdultCprType = (CprType)value.EnumValue;
            }
        }

        /// <summary>
        /// Backed by adultSetting.Cpr rather than a field. Replacing adultSetting changes this
        /// value without a notification until UpdateCprSpinnerModels or RaiseAllPropertiesChanged
        /// runs.
        /// </summary>
        public CprType AdultCprType
        {
            get
            {
                return adultSetting.Cpr;
            }

            set
            {
                if (AdultCprType == value)
                {
                    return;
                }

                if (adultSetting != null && value != adultSetting?.Cpr)
                {
                    adultSetting.Cpr = value;
                    RaisePropertyChanged(nameof(AdultCprType));
                    CheckChanges();
                }
            }
        }

        public double ChildCompressionDepthFrom => childSetting.CompressionDepthFrom;

        public double ChildCompressionDepthTo => childSetting.CompressionDepthTo;

        public double ChildVentilationVolumeFrom => childSetting.VentilationVolumeFrom;

        public double ChildVentilationVolumeTo => childSetting.VentilationVolumeTo;

        public double ChildLowerCompressionRate => childSetting.LowerCompressionRate;

        public double ChildUpperCompressionRate => childSetting.UpperCompressionRate;

        public bool ChildHasTooDeepCompressionsTurnOn
        {
            get
            {
                return childSetting.HasTooDeepCompressionsTurnOn;
            }

            set
            {
                if (ChildHasTooDeepCompressionsTurnOn == value)
                {
                    return;
                }

                if (childSetting != null && value != childSetting?.HasTooDeepCompressionsTurnOn)
                {
                    childSetting.HasTooDeepCompressionsTurnOn = value;
                    RaisePropertyChanged(nameof(ChildHasTooDeepCompressionsTurnOn));
                    CheckChanges();
                }
            }
        }

        /// <summary>
        /// A per-group pre-ventilation flag stored in childSetting, separate from the screen-wide
        /// HasPreVentilationTurnedOn.
        /// </summary>
        public bool ChildHasPreVentilation
        {
            get
            {
                return childSetting.HasPreVentilation;
            }

            set
            {
                if (ChildHasPreVentilation == value)
                {
                    return;
                }

                if (childSetting != null && value != childSetting?.HasPreVentilation)
                {
                    childSetting.HasPreVentilation = value;
                    RaisePropertyChanged(nameof(ChildHasPreVentilation));
                    CheckChanges();
                }
            }
        }

        /// <summary>
        /// Mirrors AdultCprSpinnerModel for the child group. It is also assigned by
        /// UpdateChestCompressionTargetType when the rescuer target changes.
        /// </summary>
        public SpinnerModel ChildCprSpinnerModel
        {
            get
            {
                return childCprSpinnerModel;
            }

            set
            {
                if (Equals(childCprSpinnerModel, value))
                {
                    return;
                }

                SetProperty(ref childCprSpinnerModel, value);
                ChildCprType = (CprType)value.EnumValue;
            }
        }

        public CprType ChildCprType
        {
            get
            {
                return childSetting.Cpr;
            }

            set
            {
                if (ChildCprType == value)
                {
                    return;
                }

                if (childSetting != null && value != childSetting?.Cpr)
                {
                    childSetting.Cpr = value;
                    RaisePropertyChanged(nameof(ChildCprType));
                    CheckChanges();
                }
            }
        }

        /// <summary>
        /// For the baby group, both ends of the depth and volume ranges have setters. Child ranges
        /// are read-only here, and adult has only the depth upper bound.
        /// </summary>
        public double BabyCompressionDepthFrom
        {
            get
            {
                return babySetting.CompressionDepthFrom;
            }
            set
            {
                if (BabyCompressionDepthFrom == value)
                {
                    return;
                }

                if (babySetting != null && value != babySetting.CompressionDepthFrom)
                {
                    babySetting.CompressionDepthFrom = value;
                    RaisePropertyChanged(nameof(BabyCompressionDepthFrom));
                    CheckChanges();
                }
            }
        }

        public double BabyCompressionDepthTo
        {
            get
            {
                return babySetting.CompressionDepthTo;
            }

            set
            {
                if (BabyCompressionDepthTo == value)
                {
                    return;
                }

                if (babySetting != null && value != babySetting.CompressionDepthTo)
                {
                    babySetting.CompressionDepthTo = value;
                    RaisePropertyChanged(nameof(BabyCompressionDepthTo));
                    CheckChanges();
                }
            }
        }

        public double BabyVentilationVolumeFrom
        {
            get
            {
                return babySetting.VentilationVolumeFrom;
            }
            set
            {
                if (BabyVentilationVolumeFrom == value)
                {
                    return;
                }

                if (babySetting != null && value != babySetting.VentilationVolumeFrom)
                {
                    babySetting.VentilationVolumeFrom = value;
                    RaisePropertyChanged(nameof(BabyVentilationVolumeFrom));
                    CheckChanges();
                }
            }
        }

        public double BabyVentilationVolumeTo
        {
            get
            {
                return babySetting.VentilationVolumeTo;
            }

            set
            {
                if (BabyVentilationVolumeTo == value)
                {
                    return;
                }

                if (babySetting != null && value != babySetting.VentilationVolumeTo)
                {
                    babySetting.VentilationVolumeTo = value;
                    RaisePropertyChanged(nameof(BabyVentilationVolumeTo));
                    CheckChanges();
                }
            }
        }

        public double BabyLowerCompressionRate => babySetting.LowerCompressionRate;

        public double BabyUpperCompressionRate => babySetting.UpperCompressionRate;

        public bool BabyHasTooDeepCompressionsTurnOn
        {
            get
            {
                return babySetting.HasTooDeepCompressionsTurnOn;
            }

            set
            {
                if (BabyHasTooDeepCompressionsTurnOn == value)
                {
                    return;
                }

                if (babySetting != null && value != babySetting?.HasTooDeepCompressionsTurnOn)
                {
                    babySetting.HasTooDeepCompressionsTurnOn = value;
                    RaisePropertyChanged(nameof(BabyHasTooDeepCompressionsTurnOn));
                    CheckChanges();
                }
            }
        }

        /// <summary>
        /// Stored in babySetting like the child flag, so it is saved and compared as part of that
        /// object.
        /// </summary>
        public bool BabyHasPreVentilation
        {
            get
            {
                return babySetting.HasPreVentilation;
            }

            set
            {
                if (BabyHasPreVentilation == value)
                {
                    return;
                }

                if (babySetting != null && value != babySetting?.HasPreVentilation)
                {
                    babySetting.HasPreVentilation = value;
                    RaisePropertyChanged(nameof(BabyHasPreVentilation));
                    CheckChanges();
                }
            }
        }

        /// <summary>
        /// Mirrors AdultCprSpinnerModel for the baby group. The AHA and SRFAC target rules also
        /// assign it.
        /// </summary>
        public SpinnerModel BabyCprSpinnerModel
        {
            get
            {
                return babyCprSpinnerModel;
            }

            set
            {
                if (Equals(babyCprSpinnerModel, value))
                {
                    return;
                }

                SetProperty(ref babyCprSpinnerModel, value);
                BabyCprType = (CprType)value.EnumValue;
            }
        }

        public CprType BabyCprType
        {
            get
            {
                return babySetting.Cpr;
            }

            set
            {
                if (BabyCprType == value)
                {
                    return;
                }

                if (babySetting != null && value != babySetting?.Cpr)
                {
                    babySetting.Cpr = value;
                    RaisePropertyChanged(nameof(BabyCprType));
                    CheckChanges();
                }
            }
        }

        /// <summary>
        /// All four commands are created in the constructor and point at the private handlers
        /// below.
        /// </summary>
        public MvxAsyncCommand SaveDataCommand { get; }

        public MvxCommand<DepthUnits> SetDepthUnitsCommand { get; }

        public MvxAsyncCommand ShowDisableEditingDialogCommand { get; }

        public MvxCommand<ManikinType> SelectManikinTypeCommand { get; }

        /// <summary>
        /// The three item sources start empty and are filled once in Initialize. Spinner lookups
        /// with FirstOrDefault return null until then.
        /// </summary>
        public MvxObservableCollection<SpinnerModel> SessionStartTypeItemSource { get; } = new MvxObservableCollection<SpinnerModel>();

        public MvxObservableCollection<SpinnerModel> ChestCompressionTargetItemSource { get; } = new MvxObservableCollection<SpinnerModel>();

        public MvxObservableCollection<SpinnerModel> CprTypeItemSource { get; } = new MvxObservableCollection<SpinnerModel>();

        public SettingsViewModel(IDialogService dialogService, ICrashAnalyticsService analyticsService, IRuntimeValuesService runtimeValuesService, IEnvironmentConfigurationService configurationService, IDatabaseService databaseService)
        {
            this.dialogService = dialogService;
            this.analyticsService = analyticsService;
            this.runtimeValuesService = runtimeValuesService;
            this.configurationService = configurationService;
            this.databaseService = databaseService;

            SaveDataCommand = new MvxAsyncCommand(OnSaveDataAsync);
            SetDepthUnitsCommand = new MvxCommand<DepthUnits>(OnSetDepthUnits);
            ShowDisableEditingDialogCommand = new MvxAsyncCommand(OnShowDisableEditingDialogAsync);
            SelectManikinTypeCommand = new MvxCommand<ManikinType>(OnSelectManikinType);
        }

        public override Task Initialize()
        {
            // Each enum value becomes a SpinnerModel holding its localized text and the value
            // itself, which the spinner setters cast back from EnumValue.
            ChestCompressionTargetItemSource.AddRange(EnumHelper.GetValues<ChestCompressionTargetType>().Select(e => new SpinnerModel(e.ToResources(), e)));

            CprTypeItemSource.AddRange(EnumHelper.GetValues<CprType>().Select(e => new SpinnerModel(e.ToResources(), e)));

            SessionStartTypeItemSource.AddRange(EnumHelper.GetValues<SessionStartType>().Select(e => new SpinnerModel(e.ToResources(), e)));

            // Runs after the sources are filled, because it looks up the saved values among their
            // items.
            InitializeUserPreferenceData();

            return base.Initialize();
        }

        protected override void Subscribe()
        {
            // The token is stored so Unsubscribe can hand it back.
            menuOpenedMessageToken = Messenger.Subscribe<MenuOpenedMessage>(OnMenuOpenedMessage);
            base.Subscribe();
        }

        protected override void Unsubscribe()
        {
            // Guarded so that an Unsubscribe without a matching Subscribe, or a second one, does
            // nothing.
            if (menuOpenedMessageToken != null)
            {
                Messenger.Unsubscribe<MenuOpenedMessage>(menuOpenedMessageToken);
                menuOpenedMessageToken.Dispose();
                menuOpenedMessageToken = null;
            }

            base.Unsubscribe();
        }

        /// <summary>
        /// Replaces all three settings objects and the screen-wide switches for the chosen
        /// guideline, then recomputes HasChanges and refreshes the view and the CPR spinners.
        /// </summary>
        private void SelectedGuidelineChanged(GuidelineType guidelineType)
        {
            switch (guidelineType)
            {
                case GuidelineType.Aha:
                    adultSetting = AppConstants.AhaGuidelineSetting.Adult.Settings;
                    // Child and baby presets take the current chest-compression target, so the
                    // order in which target and guideline are set changes what is loaded. The ERC
                    // baby preset is the exception.
                    childSetting = AppConstants.AhaGuidelineSetting.Junior.Settings(SelectedChestCompressionTargetType);
                    babySetting = AppConstants.AhaGuidelineSetting.Baby.Settings(SelectedChestCompressionTargetType);
                    // These go through the property setters, so each one may run CheckChanges
                    // against the newly assigned objects.
                    HasHandPositionFeedbackTurnOn = true;
                    HasPreVentilationEnabled = true;
                    HasPreVentilationTurnedOn = false;
                    break;

                case GuidelineType.Erc:
                    adultSetting = AppConstants.ErcGuidelineSetting.Adult.Settings;
                    childSetting = AppConstants.ErcGuidelineSetting.Junior.Settings(SelectedChestCompressionTargetType);
                    babySetting = AppConstants.ErcGuidelineSetting.Baby.Settings;
                    HasHandPositionFeedbackTurnOn = true;
                    HasPreVentilationEnabled = true;
                    HasPreVentilationTurnedOn = true;
                    break;

                case GuidelineType.Srfac:
                    adultSetting = AppConstants.SrfacGuidelineSetting.Adult.Settings;
                    childSetting = AppConstants.SrfacGuidelineSetting.Junior.Settings(SelectedChestCompressionTargetType);
                    babySetting = AppConstants.SrfacGuidelineSetting.Baby.Settings(SelectedChestCompressionTargetType);
                    HasHandPositionFeedbackTurnOn = true;
                    HasPreVentilationEnabled = true;
                    HasPreVentilationTurnedOn = false;
                    break;

                case GuidelineType.Custom:
                    // Custom starts from copies of the saved settings, so edits never reach
                    // SettingService's objects before saving.
                    adultSetting = Copy(SettingService.AdultSetting);
                    childSetting = Copy(SettingService.ChildSetting);
                    babySetting = Copy(SettingService.BabySetting);
                    HasHandPositionFeedbackTurnOn = SettingService.HasHandPositionFeedbackTurnOn;
                    HasPreVentilationEnabled = true;
                    HasPreVentilationTurnedOn = false;
                    break;
            }

            // Run once more so HasChanges reflects the new guideline even when none of the flag
            // setters above changed a value.
            CheckChanges();

            // The settings objects were swapped directly, so every bound getter must be read
            // again.
            RaiseAllPropertiesChanged();

            // Re-syncs the three CPR spinners with the Cpr values of the new objects.
            UpdateCprSpinnerModels();
        }

        /// <summary>
        /// Applies the rescuer-dependent CPR rule of the current guideline to the child and, where
        /// the rule covers it, the baby settings.
        /// </summary>
        private void UpdateChestCompressionTargetType()
        {
            // Skipped while the child or baby object is not yet loaded, as can happen early in
            // InitializeUserPreferenceData.
            if (babySetting == null || childSetting == null) return;

            switch (SelectedGuideline)
            {
                case GuidelineType.Aha:
                    {
                        // AHA: TwoRescuers gives To15_2 for child and baby. Any other target gives
                        // To30_2.
                        var childCpr = SelectedChestCompressionTargetType == ChestCompressionTargetType.TwoRescuers ? CprType.To15_2 : CprType.To30_2;
                        ChildCprSpinnerModel = CprTypeItemSource.FirstOrDefault(i => (CprType)i.EnumValue == childCpr);

                        var babyCpr = SelectedChestCompressionTargetType == ChestCompressionTargetType.TwoRescuers ? CprType.To15_2 : CprType.To30_2;
                        BabyCprSpinnerModel = CprTypeItemSource.FirstOrDefault(i => (CprType)i.EnumValue == babyCpr);
                        break;
                    }
                case GuidelineType.Srfac:
                    {
                        // SRFAC applies the same rule to both groups with a single value.
                        var rescurerRelatedCpr = SelectedChestCompressionTargetType == ChestCompressionTargetType.TwoRescuers ? CprType.To15_2 : CprType.To30_2;
                        ChildCprSpinnerModel = CprTypeItemSource.FirstOrDefault(i => (CprType)i.EnumValue == rescurerRelatedCpr);
                        BabyCprSpinnerModel = CprTypeItemSource.FirstOrDefault(i => (CprType)i.EnumValue == rescurerRelatedCpr);
                        break;
                    }
                case GuidelineType.Erc:
                    {
                        // ERC always sets child to To15_2 and leaves baby untouched. Custom has no
                        // case, so its CPR values stay as edited.
                        var childCpr = CprType.To15_2;
                        ChildCprSpinnerModel = CprTypeItemSource.FirstOrDefault(i => (CprType)i.EnumValue == childCpr);
                        break;
                    }
            }

            // Raised explicitly so both spinners refresh even when the guideline assigned neither
            // of them.
            RaisePropertyChanged(nameof(BabyCprSpinnerModel));
            RaisePropertyChanged(nameof(ChildCprSpinnerModel));
        }

        /// <summary>
        /// The settings are edited as copies, so SettingService keeps the saved values until
        /// SaveDataCommand runs and CheckChanges can tell them apart.
        /// </summary>
        private static ManikinSettingData Copy(ManikinSettingData setting) => JsonConvert.DeserializeObject<ManikinSettingData>(JsonConvert.SerializeObject(setting));

        private void OnSetDepthUnits(DepthUnits obj)
        {
            SelectedDepthUnits = obj;
        }

        private void OnSelectManikinType(ManikinType manikinType)
        {
            // The chosen type is also sent as the event's extra argument.
            SelectedManikinType = manikinType;
            AnalyticProvider.TrackEvent(AnalyticsTitle, Zalrevel.Events.Models.Enums.InteractionType.Touch, "Select manikin type", Zalrevel.Events.Models.Enums.EventType.Count, manikinType.ToString());
        }

        private void CheckChanges()
        {
            // Returns without touching HasChanges while any working copy is null, as during
            // start-up.
            if (adultSetting == null || childSetting == null || babySetting == null) return;

            // Any one of the nine comparisons differing marks changes. The settings objects are
            // compared through ManikinSettingData.Equals against SettingService's saved objects.
            HasChanges = !adultSetting.Equals(SettingService.AdultSetting) ||
                         !childSetting.Equals(SettingService.ChildSetting) ||
                         !babySetting.Equals(SettingService.BabySetting) ||
                         SelectedDepthUnits != SettingService.DepthUnits.GetValue() ||
                         HasHandPositionFeedbackTurnOn != SettingService.HasHandPositionFeedbackTurnOn ||
                         HasPreVentilationTurnedOn != SettingService.HasPreVentilationTurnedOn ||
                         SelectedChestCompressionTargetType != SettingService.ChestCompressionTarget ||
                         SelectedGuideline != SettingService.Guideline ||
                         sessionStartType != SettingService.SessionStartType;
        }

        /// <summary>
        /// Copies every working value into SettingService and then persists
        /// SettingService.UserSetting through the database service.
        /// </summary>
        private Task OnSaveDataAsync()
        {
            AnalyticProvider.TrackEvent(AnalyticsTitle, Zalrevel.Events.Models.Enums.InteractionType.Touch, "Save Button", Zalrevel.Events.Models.Enums.EventType.Count);
            try
            {
                IsBusy = true;
                // Cleared before SettingService is updated, so a later menu open does not prompt
                // again for the same edits.
                HasChanges = false;

                SettingService.Guideline = SelectedGuideline;
                SettingService.ChestCompressionTarget = SelectedChestCompressionTargetType;
                SettingService.HasHandPositionFeedbackTurnOn = HasHandPositionFeedbackTurnOn;
                SettingService.HasPreVentilationTurnedOn = HasPreVentilationTurnedOn;
                // Fresh copies go to SettingService so that further edits on this screen's objects
                // do not alter the saved ones.
                SettingService.AdultSetting = Copy(adultSetting);
                SettingService.ChildSetting = Copy(childSetting);
                SettingService.BabySetting = Copy(babySetting);
                SettingService.SessionStartType = sessionStartType;

                // Depth units are written only when they differ from the stored value.
                if (SelectedDepthUnits != SettingService.DepthUnits.GetValue())
                {
                    SettingService.DepthUnits = SelectedDepthUnits;
                }

                // The database task is returned, not awaited. Because the method is not async, the
                // finally block clears IsBusy as soon as the task is returned, and the catch only
                // sees exceptions thrown before that point.
                return databaseService.UpdateUserSettingAsync(SettingService.UserSetting);
            }
            catch (Exception e)
            {
                // The error is tracked and a completed task is returned, so the command finishes
                // normally with HasChanges already false.
                analyticsService.TrackError(e);
                return Task.CompletedTask;
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Loads the saved preferences into the screen in an order that lets each setter find what
        /// it needs, then leaves HasChanges false.
        /// </summary>
        private void InitializeUserPreferenceData()
        {
            // Setting the guideline runs SelectedGuidelineChanged only when it differs from the
            // field's current value. When it does not, the settings objects stay null until the
            // copies below.
            SelectedGuideline = SettingService.Guideline;

            // If the objects are still null, this setter's CheckChanges and CPR update return
            // early.
            ChestCompressionTargetSpinnerModel = ChestCompressionTargetItemSource.FirstOrDefault(i => (ChestCompressionTargetType)i.EnumValue == SettingService.ChestCompressionTarget);

            SessionStartTypeSpinnerModel = SessionStartTypeItemSource.FirstOrDefault((i) => (SessionStartType)i.EnumValue == SettingService.SessionStartType);

            HasHandPositionFeedbackTurnOn = SettingService.HasHandPositionFeedbackTurnOn;

            HasPreVentilationTurnedOn = SettingService.HasPreVentilationTurnedOn;

            HasPreVentilationEnabled = true;

            SelectedDepthUnits = SettingService.DepthUnits.GetValue();

            // The saved settings replace whatever the guideline loaded, so the screen starts from
            // the stored values even for a preset guideline.
            adultSetting = Copy(SettingService.AdultSetting);
            childSetting = Copy(SettingService.ChildSetting);
            babySetting = Copy(SettingService.BabySetting);

            SelectedGuideline = SettingService.Guideline;

            // Spinners are matched to the copies' Cpr values.
            UpdateCprSpinnerModels();

            // Cleared last, because setters above may have set it while the objects were being
            // swapped.
            HasChanges = false;
        }

        /// <summary>
        /// Restores every editable value from SettingService, used when the user discards from the
        /// save prompt.
        /// </summary>
        private void DiscardChanges()
        {
            // Set first. Its CPR update still acts on the edited objects, which are replaced on
            // the next lines.
            SelectedChestCompressionTargetType = SettingService.ChestCompressionTarget;
            HasHandPositionFeedbackTurnOn = SettingService.HasHandPositionFeedbackTurnOn;
            HasPreVentilationTurnedOn = SettingService.HasPreVentilationTurnedOn;
            adultSetting = Copy(SettingService.AdultSetting);
            childSetting = Copy(SettingService.ChildSetting);
            babySetting = Copy(SettingService.BabySetting);
            SelectedDepthUnits = SettingService.DepthUnits.GetValue();
            // If the saved guideline differs from the current one, its setter reloads settings for
            // it. For a preset guideline, that replaces the copies made above.
            SelectedGuideline = SettingService.Guideline;

            SessionStartTypeSpinnerModel = SessionStartTypeItemSource.FirstOrDefault(i => (SessionStartType)i.EnumValue == SettingService.SessionStartType);
            ChestCompressionTargetSpinnerModel = ChestCompressionTargetItemSource.FirstOrDefault(i => (ChestCompressionTargetType)i.EnumValue == SettingService.ChestCompressionTarget);
            UpdateCprSpinnerModels();

            // Needed because the settings fields were assigned directly, without notifications.
            RaiseAllPropertiesChanged();
            // Cleared last so that changes flagged by the setters above do not survive.
            HasChanges = false;
        }

        private void OnMenuOpenedMessage(MenuOpenedMessage obj)
        {
            // Only unsaved edits lead to a prompt.
            if (!HasChanges) return;

            // The dialog task is not awaited here, so the message handler returns at once.
            CheckSavingData().Forget();
        }

        private async Task CheckSavingData()
        {
            var result = await dialogService.ShowWarningAsync(Presentation.Localization.Resources.DialogView_Save_Changes_Title, Presentation.Localization.Resources.DialogView_Save_Changes_Message, Presentation.Localization.Resources.Save, Presentation.Localization.Resources.Discard);
            switch (result)
            {
                // Positive saves through SaveDataCommand. Negative and None both discard, so
                // closing the dialog without a choice drops the edits.
                case ResultAlertType.Positive:
                    SaveDataCommand.Execute();
                    break;
                case ResultAlertType.None:
                case ResultAlertType.Negative:
                    DiscardChanges();
                    break;
            }
        }

        private Task OnShowDisableEditingDialogAsync()
        {
            // Nothing is shown when editing is allowed (Custom) or for free users.
            if (IsChangeAvailable || IsFreeUser)
            {
                return Task.CompletedTask;
            }
            // The event is tracked only when the dialog is actually shown.
            AnalyticProvider.TrackEvent(AnalyticsTitle, Zalrevel.Events.Models.Enums.InteractionType.Touch, $"Show Disable Editing", Zalrevel.Events.Models.Enums.EventType.Count);
            return dialogService.ShowComfirmAsync(Presentation.Localization.Resources.SettingsView_Editing_Guidelines_Title, Presentation.Localization.Resources.SettingsView_Editing_Guidelines_Message, Presentation.Localization.Resources.Okay, AlertObjectViewType.Editing, Presentation.Localization.Resources.Custom);
        }

        /// <summary>
        /// Looks up the item for each group's Cpr, so all three settings objects must be assigned.
        /// The CprType setters return early because the values already match.
        /// </summary>
        private void UpdateCprSpinnerModels()
        {
            AdultCprSpinnerModel = CprTypeItemSource.FirstOrDefault(i => (CprType)i.EnumValue == adultSetting.Cpr);
            ChildCprSpinnerModel = CprTypeItemSource.FirstOrDefault(i => (CprType)i.EnumValue == childSetting.Cpr);
            BabyCprSpinnerModel = CprTypeItemSource.FirstOrDefault(i => (CprType)i.EnumValue == babySetting.Cpr);
        }
    }
}
