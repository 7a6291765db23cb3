/*
 * Drives the screen that lists BLE and USB manikins for one training mode, which Prepare sets from
 * the navigation parameter. The mode decides which device items CreateDeviceItem marks enabled. It
 * also gates the two navigation buttons through CanNavigateToTraining and
 * CanNavigateArrangeManikins. Those flags depend on the device lists and statuses, so they are
 * raised again after each collection refresh and each device status message. The training command
 * picks its destination screen and resuscitation protocol from the same mode.
 */
using System.Linq;
using System.Threading.Tasks;

using MvvmCross.Commands;
using MvvmCross.ViewModels;
using Plugin.SimpleAudioPlayer;
using Plugin.DeviceOrientation.Abstractions;
using MvvmCross.Plugin.Messenger;

using Zalrevel.Ble;
using Zalrevel.Usb;

using SkillReporter.Core.Infrastructure.Extensions;
using SkillReporter.Core.Infrastructure.Messages;

using SkillReporter.Core.Models;
using SkillReporter.Core.Models.Enums;
using SkillReporter.Core.Models.Devices;
using SkillReporter.Core.Models.Devices.Manikins;

using SkillReporter.Core.Services.Sessions;
using SkillReporter.Core.Services.Database;
using SkillReporter.Core.Services.Dialogs;
using SkillReporter.Core.Services.Manikins;
using SkillReporter.Core.Services.Runtime;
using SkillReporter.Core.Services.Analytics;
using SkillReporter.Core.Services.ApplicationServices.PhoneAction;

using SkillReporter.Core.Presentation.Navigation.Parameters;

using SkillReporter.Core.Presentation.ViewModels.Devices.Items;
using SkillReporter.Core.Presentation.ViewModels.Base;
using SkillReporter.Core.Presentation.ViewModels.Base.Items;

namespace SkillReporter.Core.Presentation.ViewModels.Devices
{
	public class TrainingDevicesViewModel : BaseDeviceViewModel, IMvxViewModel<TrainingDevicesParameter>
	{
		#region Fields
		private string _title = Localization.Resources.ManikinsView_Title;
		private TrainingNavigationType _trainingNavigationType;
		#endregion

		#region Properties
		public override string Title
		{
			get => _title;
			set
			{
				if (string.Equals(_title, value)) return;
				_title = value;
				RaisePropertyChanged(() => Title);
			}
		}

		public override bool IsSearchingIndicatorAvailable => true;
		public override string AnalyticsTitle => "Training Devices View";

		public override ConnectionDeviceType SelectedConnectionDeviceType => base.SelectedConnectionDeviceType;
		/// <summary>
		/// Changing the mode re-notifies every property computed from it, so buttons and the
		/// connection type switch update together.
		/// </summary>
		public TrainingNavigationType TrainingNavigationType
		{
			get => _trainingNavigationType;
			set
			{
				if (_trainingNavigationType == value) return;
				SetProperty(ref _trainingNavigationType, value);

				RaisePropertyChanged(() => CanNavigateArrangeManikins);
				RaisePropertyChanged(() => CanNavigateToTraining);
				RaisePropertyChanged(() => IsConnectionTypeChangingEnable);
			}
		}
		/// <summary>
		/// Requires more than one connected manikin outside DFU mode; for HPCPR, Little firmware
		/// units do not count. Example: two connected, one Little, gives a count of 1 and false.
		/// The training flag must also hold.
		/// </summary>
		public bool CanNavigateArrangeManikins
		{
			get
			{
				var manikins = ManikinsService.GetConnectedManikins(SelectedConnectionDeviceType)?.Where(d => !d.IsInDFUMode);
				if (manikins == null || !manikins.Any()) return false;

				if (TrainingNavigationType == TrainingNavigationType.HPCPR)
				{
					return manikins.Where(d => d.DeviceFirmwareType != DeviceFirmwareType.Little).Count() > 1 && CanNavigateToTraining;
				}

				return manikins.Count() > 1 && CanNavigateToTraining;
			}
		}
		public virtual bool CanNavigateToTraining
		{
			get
			{
				if (!IsAnyDeviceConnectedAndNotBusy) return false;
				var itemSource = SelectedConnectionDeviceType == ConnectionDeviceType.Ble ? BleManikinsItemSource : UsbManikinsItemSource;

				// An empty list blocks navigation.
				if (itemSource.Count() < 1) return false;

				// Searching indicators can sit in the item lists, so each query below keeps only
				// BaseDeviceItemViewModel entries.
				var isAllDevicesInDFUMod = false;
				var isAnyDeviceInDFUMode = false;
				var isAnyDeviceIncompatible = false;

				if (TrainingNavigationType == TrainingNavigationType.ChokingBaby)
				{
					// All returns true on an empty sequence, so with no connected baby manikin
					// this flag is true and navigation is blocked. The DFU check covers connected
					// and unconnected baby items. A connected baby item that is disabled makes the
					// device incompatible.
					isAllDevicesInDFUMod = itemSource.Where(i => i is BaseDeviceItemViewModel device && device.IsConnected && device.FamilyType == ManikinFamilyType.Baby).All(i => ((BaseDeviceItemViewModel)i).IsInDFUMode);
					isAnyDeviceInDFUMode = itemSource.Where(i => i is BaseDeviceItemViewModel device && device.FamilyType == ManikinFamilyType.Baby).Any(i => ((BaseDeviceItemViewModel)i).IsInDFUMode);
					isAnyDeviceIncompatible = itemSource.Where(i => i is BaseDeviceItemViewModel device && device.FamilyType == ManikinFamilyType.Baby).Any(i => i is BaseDeviceItemViewModel device && !device.IsEnable && device.IsConnected);
				}
				else
				{
					// Here incompatibility means every connected device is disabled. Example: two
					// connected, one disabled, leaves the flag false. With no connected device
					// both All calls return true, blocking navigation. The any-DFU flag stays
					// false in this branch.
					isAllDevicesInDFUMod = itemSource.Where(i => i is BaseDeviceItemViewModel device && device.IsConnected).All(i => ((BaseDeviceItemViewModel)i).IsInDFUMode);
					isAnyDeviceIncompatible = itemSource.Where(i => i is BaseDeviceItemViewModel device && device.IsConnected).All(i => !((BaseDeviceItemViewModel)i).IsEnable);
				}

				return !isAnyDeviceIncompatible && !isAnyDeviceInDFUMode && !isAllDevicesInDFUMod;
			}
		}

		/// <summary>
		/// Switching between BLE and USB is locked in ChokingBaby mode and while any device is
		/// busy.
		/// </summary>
		public bool IsConnectionTypeChangingEnable => TrainingNavigationType != TrainingNavigationType.ChokingBaby && !IsAnyDeviceBusy;
		#endregion

		#region Commands
		public MvxAsyncCommand NavigationTrainingCommand { get; }
		public MvxAsyncCommand NavigateArrangeManikinsCommand { get; }
		#endregion

		#region Constructor
		public TrainingDevicesViewModel(IManikinsService manikinsService, IDialogService dialogService, IMvxMessenger mvxMessenger, IPhoneActionService phoneActionService, IRuntimeValuesService runtimeValuesService, IDatabaseService databaseService, ISessionsService sessionsService)
			   : base(manikinsService, dialogService, mvxMessenger, phoneActionService, runtimeValuesService, databaseService, sessionsService)
		{
			NavigationTrainingCommand = new MvxAsyncCommand(OnNavigationTrainingAsync);
			NavigateArrangeManikinsCommand = new MvxAsyncCommand(OnNavigateArrangeManikinsAsync);
		}

		public void Prepare(TrainingDevicesParameter parameter)
		{
			TrainingNavigationType = parameter.TrainingNavigationType;
		}
		#endregion

		#region Methods
		public override Task Initialize()
		{
			// Orientation is unlocked before the base initialisation runs.
			PhoneActionService.UnlockOrientation();

			return base.Initialize();
		}

		public override void ViewAppeared()
		{
			// Spins the searching indicators only while this view is on screen; ViewDisappeared
			// stops them.
			ToggleProgress(true);

			base.ViewAppeared();
		}

		public override void ViewDisappeared()
		{
			ToggleProgress(false);

			base.ViewDisappeared();
		}

		protected override BaseDeviceItemViewModel CreateDeviceItem(ZalrevelDevice device, bool isEnable = true)
		{
			// HPCPR disables Little firmware devices. ChokingBaby enables only baby family
			// ManikinDevice units with Little firmware. Other modes keep the caller's isEnable
			// value.
			switch (TrainingNavigationType)
			{
				case TrainingNavigationType.HPCPR:
					isEnable = device.DeviceFirmwareType != DeviceFirmwareType.Little;
					break;
				case TrainingNavigationType.ChokingBaby:
					var manikin = device as ManikinDevice;
					isEnable = manikin != null && manikin.FamilyType == ManikinFamilyType.Baby && device.DeviceFirmwareType == DeviceFirmwareType.Little;
					break;
				default:
					break;
			}

			return base.CreateDeviceItem(device, isEnable: isEnable);
		}

		protected async override Task RefreshDeviceCollection()
		{
			await base.RefreshDeviceCollection();

			// Both flags are computed from the refreshed lists, so they are raised only after the
			// base refresh completes.
			await RaisePropertyChanged(() => CanNavigateToTraining);
			await RaisePropertyChanged(() => CanNavigateArrangeManikins);
		}

		protected override void OnUpdateDeviceStatusMessage(UpdateDeviceStatusMessage message)
		{
			base.OnUpdateDeviceStatusMessage(message);

			RaisePropertyChanged(nameof(CanNavigateToTraining));
			RaisePropertyChanged(nameof(CanNavigateArrangeManikins));
		}

		private Task OnNavigationTrainingAsync()
		{
			// Does nothing, not even the analytics event, when no device is connected and free.
			if (!IsAnyDeviceConnectedAndNotBusy) return Task.CompletedTask;

			AnalyticProvider.TrackEvent(
						eventCategory: AnalyticsTitle,
						interaction: Zalrevel.Events.Models.Enums.InteractionType.Adjust,
						eventName: "Training Button",
						eventType: Zalrevel.Events.Models.Enums.EventType.Completed);

			switch (TrainingNavigationType)
			{
				case TrainingNavigationType.ChokingBaby:
					return NavigationService.NavigateChokingBabyAsync();
				case TrainingNavigationType.CPRGame:
					return NavigationService.NavigatePlayersAsync();
				case TrainingNavigationType.CPR:
					// CPR takes its protocol from settings, while HPCPR and Compressions use fixed
					// protocols. An unlisted mode only records the event.
					return NavigateToTraining(SettingService.SessionProtocolType);
				case TrainingNavigationType.HPCPR:
					return NavigateToTraining(ResuscitationProtocolType.HPCPR);
				case TrainingNavigationType.Compressions:
					return NavigateToTraining(ResuscitationProtocolType.Compressions);
				default:
					return Task.CompletedTask;
			}

		}

		private Task OnNavigateArrangeManikinsAsync()
		{
			AnalyticProvider.TrackEvent(
						eventCategory: AnalyticsTitle,
						interaction: Zalrevel.Events.Models.Enums.InteractionType.Adjust,
						eventName: "Navigate Arrange Manikins Button",
						eventType: Zalrevel.Events.Models.Enums.EventType.Completed);

			return NavigationService.NavigateArrangeManikinsAsync(TrainingNavigationType);
		}

		private void ToggleProgress(bool isRunning)
		{
			// Only the first indicator in each list is changed; a list with none is left alone.
			if (BleManikinsItemSource.FirstOrDefault(i => i is SearchingIndicatorItemViewModel) is SearchingIndicatorItemViewModel bleIndicator)
				bleIndicator.IsRuning = isRunning;

			if (UsbManikinsItemSource.FirstOrDefault(i => i is SearchingIndicatorItemViewModel) is SearchingIndicatorItemViewModel usbIndicator)
				usbIndicator.IsRuning = isRunning;
		}

		private Task NavigateToTraining(ResuscitationProtocolType protocol)
		{
			// Only non-learner users whose sessions do not start on the first compression get the
			// regular training screen. Everyone else, including any learner, goes to auto
			// training.
			return !SettingService.IsLearnerUser && SettingService.SessionStartType != SessionStartType.OnFirstCompression
				? NavigationService.NavigateTrainingAsync(protocol)
				: NavigationService.NavigateAutoTrainingAsync(protocol);
		}
		#endregion
	}
}
