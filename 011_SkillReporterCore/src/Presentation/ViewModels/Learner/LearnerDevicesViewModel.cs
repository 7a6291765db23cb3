/*
 * Drives the learner's manikin connection screen as a state machine over LearnerConnectManikin,
 * moving through turn-on, searching, connecting, connected, failed and choose-another states.
 * Device status messages handled in OnUpdateDeviceStatusMessage move the state. On a connection it
 * starts a preview session, which subscribes to compression events and feeds CompressionComplete.
 * While searching with nothing connected or busy, each refresh auto-connects the first listed BLE
 * manikin. The fields currentManikin and failedConnectedManikin are shared by all handlers and are
 * reset when the device disappears. Leaving the screen stops the preview first, and manikins with
 * outdated firmware are refused with a warning and disconnected.
 */
using Zalrevel.LifeDesign.XamarinQcpr.Components.Common;
using MvvmCross.Commands;
using MvvmCross.Plugin.Messenger;
using System;
using System.Linq;
using System.Threading.Tasks;
using SkillReporter.Core.Constants;
using SkillReporter.Core.Infrastructure;
using SkillReporter.Core.Models;
using SkillReporter.Core.Models.Enums;
using SkillReporter.Core.Models.Devices;
using SkillReporter.Core.Models.Devices.Manikins;
using SkillReporter.Core.Infrastructure.Helpers;
using SkillReporter.Core.Services.Database;
using SkillReporter.Core.Services.Manikins;
using SkillReporter.Core.Services.Dialogs;
using SkillReporter.Core.Services.Sessions;
using SkillReporter.Core.Infrastructure.Messages;
using SkillReporter.Core.Presentation.Localization;
using SkillReporter.Core.Services.Analytics;
using SkillReporter.Core.Services.Guidelines;
using SkillReporter.Core.Infrastructure.Extensions;
using SkillReporter.Core.Presentation.ViewModels.Base;
using SkillReporter.Core.Services.Runtime;
using SkillReporter.Core.Services.ApplicationServices.PhoneAction;
using SkillReporter.Core.Presentation.ViewModels.Base.Items;
using SkillReporter.Core.Presentation.ViewModels.Learner.Items;

namespace SkillReporter.Core.Presentation.ViewModels.Learner
{
  public class LearnerDevicesViewModel
    : BaseDeviceViewModel
  {
    private readonly IGuidelinesService guidelinesService;

    private string _title = Resources.LearnerView_Title;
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

    public override string AnalyticsTitle => "Learner Devices View";

    private LearnerConnectManikin state;
    public LearnerConnectManikin State
    {
      get => state;
      set
      {
        if (state == value)
          return;
        // IsContinueEnabled is derived from State, so the view is told to re-read it whenever
        // State actually changes.
        if (SetProperty(ref state, value))
          RaisePropertyChanged(() => IsContinueEnabled);
      }
    }

    /// <summary>
    /// These two flags stop a second preview session from starting, either while one is running or
    /// while one is still being set up.
    /// </summary>
    private bool isPreviewSession;
    private bool isPreviewStarting;
    private SubscriptionEventHandler subscriptionEventHandler;

    private CompressionComplete compressionComplete;

    public CompressionComplete CompressionComplete
    {
      get => compressionComplete;
      set
      {
        if (Equals(compressionComplete, value))
          return;

        SetProperty(ref compressionComplete, value);
      }
    }

    /// <summary>
    /// In TurnOn, Continue is always enabled. In Connected, it also needs a connected device that
    /// is not busy. Every other state disables it.
    /// </summary>
    public bool IsContinueEnabled => State == LearnerConnectManikin.TurnOn ||
      (State == LearnerConnectManikin.Connected && IsAnyDeviceConnectedAndNotBusy);

    private ManikinDevice currentManikin;

    public ManikinDevice SelectedManikin => currentManikin;

    private ZalrevelDevice failedConnectedManikin;

    /// <summary>
    /// When the manikin has no title, the name of its device type enum value is shown instead.
    /// </summary>
    public string ManikinName => currentManikin == null
      ? string.Empty
      : currentManikin.ManikinTitle ?? currentManikin.ZalrevelDeviceType.ToString();

    public MvxAsyncCommand ContinueCommand { get; }

    public MvxAsyncCommand ChangeManikinCommand { get; }

    public MvxAsyncCommand ReconnectManikinCommand { get; }

    public LearnerDevicesViewModel(
      IManikinsService manikinsService,
      IDialogService dialogService,
      IMvxMessenger mvxMessenger,
      IPhoneActionService phoneActionService,
      IRuntimeValuesService runtimeValuesService,
      IDatabaseService databaseService,
      ISessionsService sessionsService,
      IGuidelinesService guidelinesService)
      : base(manikinsService, dialogService, mvxMessenger, phoneActionService, runtimeValuesService, databaseService, sessionsService)
    {
      this.guidelinesService = guidelinesService;

      // Starts in TurnOn, so Continue is enabled before any device has been found.
      State = LearnerConnectManikin.TurnOn;

      // Continue cannot run while IsBusy is set, for example during the preview setup or while
      // navigating.
      ContinueCommand = new MvxAsyncCommand(OnContinueAsync, () => !IsBusy);
      ChangeManikinCommand = new MvxAsyncCommand(OnChangeManikinAsync);
      ReconnectManikinCommand = new MvxAsyncCommand(OnReconnectManikinAsync);
    }


    public override async Task Initialize()
    {
      await base.Initialize();

      await RefreshLocationAndBluetoothStatus();
    }

    public override void ViewAppeared()
    {
      base.ViewAppeared();

      // The connection may have dropped while another screen was shown, so a stale Connected state
      // falls back to Searching and both tracked manikins are forgotten.
      if (State == LearnerConnectManikin.Connected && !IsAnyDeviceConnected)
      {
        State = LearnerConnectManikin.Searching;

        currentManikin = null;
        failedConnectedManikin = null;
      }
    }

    protected override BaseDeviceItemViewModel CreateDeviceItem(ZalrevelDevice device, bool isEnable = true)
    {
      return new LearnerManikinItemViewModel(ConnectionDeviceType.Ble, device, isEnable, AnalyticsTitle);
    }

    protected override async Task RefreshDeviceCollection()
    {
      await base.RefreshDeviceCollection();
      // Auto-connect happens only in Searching. ChooseAnother, Connected and the other states
      // never trigger it, even when manikins are listed.
      if (!IsAnyDeviceConnected &&
        !IsAnyDeviceBusy &&
        BleManikinsItemSource.Count > 0 &&
        State == LearnerConnectManikin.Searching)
      {
        var manikinItem = BleManikinsItemSource.Cast<LearnerManikinItemViewModel>().FirstOrDefault();
        // The connect runs without being awaited, so the refresh finishes immediately and errors
        // are logged inside ConnectManikin.
        ConnectManikin(manikinItem.Device).Forget();
      }
    }

    protected override System.Collections.Generic.IEnumerable<ZalrevelDevice> GetDevices()
    {
      // Manikins that report NeedUpdatingFirmware are left out of the list.
      return ManikinsService.GetScannedManikins(ConnectionDeviceType.Ble).Where(i => i.State != DeviceState.NeedUpdatingFirmware);
    }

    protected override void OnUpdateDeviceStatusMessage(UpdateDeviceStatusMessage message)
    {
      base.OnUpdateDeviceStatusMessage(message);
      switch (message.Device.State)
      {
        case DeviceState.Connecting:
          // The connecting device becomes the tracked manikin, so ManikinName is raised here
          // before any later state change.
          currentManikin = message.Device as ManikinDevice;
          RaisePropertyChanged(() => ManikinName);
          State = LearnerConnectManikin.Connecting;
          break;
        case DeviceState.Connected:
          State = LearnerConnectManikin.Connected;
          // The preview starts in the background. Its guard flags ignore repeated Connected
          // messages while it is running or starting.
          StartPreviewSession().Forget();
          break;
        case DeviceState.Disconnecting:
          currentManikin = null;
          break;
        case DeviceState.Failed:
          State = LearnerConnectManikin.ConnectionFailed;
          failedConnectedManikin = message.Device;
          break;
        case DeviceState.Disappeared:
          // A disappearing device matters only if it is the tracked or the failed manikin. The
          // null-conditional checks cover the case where neither is set.
          if (message.Device.Id == currentManikin?.Id || message.Device.Id == failedConnectedManikin?.Id)
          {
            State = LearnerConnectManikin.Searching;
            // Busy is cleared so that Continue can run again after falling back to Searching.
            IsBusy = false;
            currentManikin = null;
            failedConnectedManikin = null;
          }
          break;
      }
    }

    protected override async Task OnGoBackAsync()
    {
      await DisconnectManikin();
      await NavigationService.CloseToRoot();
    }

    private Task OnContinueAsync()
    {
      // From TurnOn, this switches to Searching and asks the first listed item to connect. From
      // Connected or ChooseAnother, it moves on to configuration. Any other state does nothing.
      switch (State)
      {
        case LearnerConnectManikin.TurnOn:
          State = LearnerConnectManikin.Searching;
          if (BleManikinsItemSource.FirstOrDefault() is LearnerManikinItemViewModel manikinItem)
            manikinItem.ConnectCommand.ExecuteAsync().Forget();
          break;
        case LearnerConnectManikin.Connected:
        case LearnerConnectManikin.ChooseAnother:
          return NavigateToConfiguration();
      }

      return Task.CompletedTask;
    }

    private async Task OnChangeManikinAsync()
    {
      // The state is set before disconnecting so that the refresh below sees ChooseAnother rather
      // than Searching and does not reconnect automatically.
      State = LearnerConnectManikin.ChooseAnother;
      await DisconnectManikin();
      await RefreshDeviceCollection();
    }

    private async Task NavigateToConfiguration()
    {
      // The firmware check runs again here, so an unsupported manikin never reaches configuration.
      if (await IsUnsupportedManikin())
        return;
      try
      {
        IsBusy = true;
        // The preview session is aborted and its event handler detached before navigating away.
        await StopPreviewSession();

        await NavigationService.NavigateSessionConfigurationAsync();
      }
      catch (Exception exception)
      {
        CrashAnalyticsService.Instance.TrackError(exception);
      }
      finally
      {
        IsBusy = false;
      }
    }

    private async Task ConnectManikin(ZalrevelDevice device)
    {
      try
      {
        // Failures are only logged. Connection progress reaches the screen through status
        // messages, not through this method's result.
        await ManikinsService.ConnectDeviceAsync(device);
        await RefreshDeviceCollection();
      }
      catch (Exception exception)
      {
        CrashAnalyticsService.Instance.TrackError(exception);
      }
    }

    private Task OnReconnectManikinAsync()
    {
      // With no scanned manikins the screen goes back to searching; otherwise the connection to
      // the manikin that last failed is retried.
      var scannedManikins = ManikinsService.GetScannedManikins(ConnectionDeviceType.Ble);
      if (!scannedManikins.Any())
        State = LearnerConnectManikin.Searching;
      else
        return ConnectManikin(failedConnectedManikin);

      return Task.CompletedTask;
    }

    private async Task DisconnectManikin()
    {
      // Does nothing when no manikin is tracked, so going back without a connection just closes to
      // root.
      if (currentManikin == null) return;
      try
      {
        IsBusy = true;
        await StopPreviewSession();
        await ManikinsService.DisconnectDeviceAsync(currentManikin);
        await RefreshDeviceCollection();
      }
      catch (Exception exception)
      {
        CrashAnalyticsService.Instance.TrackError(exception);
      }
      finally
      {
        IsBusy = false;
      }
    }

    private async Task StartPreviewSession()
    {
      if (isPreviewSession || isPreviewStarting) return;
      isPreviewStarting = true;
      try
      {
        // An unsupported manikin exits early; the finally block still clears the starting flag and
        // IsBusy.
        if (await IsUnsupportedManikin()) return;
        IsBusy = true;
        var target = BleManikinsItemSource.Cast<LearnerManikinItemViewModel>().FirstOrDefault(i => i.Device.Id == currentManikin.Id);
        // Waits in 500 ms steps until the manikin's list item has finished loading its battery
        // state. If no matching item is found, it does not wait at all.
        while (target?.IsBatteryStateLoading == true)
          await Task.Delay(500);

        await SubscribeToCharacteristicsAsync();
        // Setup order is: subscribe to events, set the UniversalAdult protocol, set the AHA
        // guideline, then start the session.
        await SessionHelper.SetProtocolAsync(currentManikin, Zalrevel.Ble.ServiceDefinitions.CprProtocolEnum.UniversalAdult);
        await guidelinesService.SetGuidelineAsync(currentManikin, GuidelineType.Aha);
        await SessionsService.StartSessionAsync(currentManikin, true, false);
        // The session is marked as running only after every setup step has succeeded.
        isPreviewSession = true;
        target = null;
      }
      catch (Exception exception)
      {
        isPreviewSession = false;
        CrashAnalyticsService.Instance.TrackError(exception);
      }
      finally
      {
        isPreviewStarting = false;
        IsBusy = false;
      }
    }

    private async Task StopPreviewSession()
    {
      if (!isPreviewSession) return;
      try
      {
        // The flag is cleared before the awaits, so a second call made meanwhile returns at once
        // instead of aborting twice.
        isPreviewSession = false;
        await SessionsService.AbortSessionAsync(currentManikin);
        await UnsubscribeToCharacteristics(currentManikin);
      }
      catch (Exception exception)
      {
        CrashAnalyticsService.Instance.TrackError(exception);
      }
    }


    private async Task SubscribeToCharacteristicsAsync()
    {
      // The returned handler is kept so UnsubscribeToCharacteristics can detach the same delegate
      // later.
      subscriptionEventHandler = await SessionsService.SubscribeEventsAsync(currentManikin);
      subscriptionEventHandler.CompressionCompleteEventChanged += OnCompressionCompleteEventChanged;
    }

    private Task UnsubscribeToCharacteristics(ManikinDevice manikin)
    {
      // Nothing to detach if no subscription was made or no manikin is given.
      if (subscriptionEventHandler == null || manikin == null)
        return Task.CompletedTask;

      subscriptionEventHandler.CompressionCompleteEventChanged -= OnCompressionCompleteEventChanged;

      return Task.CompletedTask;
    }

    private void OnCompressionCompleteEventChanged(Zalrevel.Ble.ServiceDefinitions.Compression.CompressionCompleteEvent newValue)
    {
      // A new CompressionComplete object is created for each event, with the depth and release
      // values copied from it.
      CompressionComplete = new CompressionComplete()
      {
        MaxCompressionDepth = newValue.MaxCompressionDepth,
        IncompleteRelease = newValue.IncompleteRelease
      };
    }

    private async Task<bool> IsUnsupportedManikin()
    {
      // A manikin without a BLE device is treated as supported.
      if (currentManikin.BleDevice == null)
        return false;

      // A manikin in DFU mode is always refused. Outside DFU mode, it is refused only if it has a
      // force-updatable version, is not in the Baby family, and its version is below
      // OutdatedLittleFirmwareVersion.
      if (!currentManikin.IsInDFUMode)
      {
        if (!currentManikin.BleDevice.HasForceUpdatableVersion())
          return false;

        var currentVersion = currentManikin.BleDevice.FirmwareVersion ?? currentManikin.BleDevice.AdvertisedLittleInfo?.FirmwareVersion;
        if (currentManikin.BleDevice.DeviceType.ToManikinFamily() == ManikinFamilyType.Baby || currentVersion >= AppConstants.OutdatedLittleFirmwareVersion)
          return false;
      }

      // After the warning the manikin is disconnected and the state set to ChooseAnother, and true
      // tells the caller to stop.
      await DialogService.ShowComfirmAsync(Resources.Warning, Resources.LearnerView_FirmwareOutOfDate, Resources.Okay, AlertObjectViewType.Warning);
      await ManikinsService.DisconnectDeviceAsync(currentManikin);
      State = LearnerConnectManikin.ChooseAnother;

      return true;
    }
  }
}
