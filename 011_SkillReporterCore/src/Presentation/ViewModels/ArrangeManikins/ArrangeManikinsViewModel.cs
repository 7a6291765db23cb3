/*
 * Lets the user fix the order of connected manikins by compressing each one in turn. Initialize
 * builds one item per eligible manikin, marks the first as waiting, and starts a preview session
 * that sets a compressions protocol on every item and subscribes them to characteristics. After
 * that, messenger messages drive the work: a compression moves that item into the next open slot
 * and records its id, and a disappearance pushes the item to the end of the list. When no item is
 * left to wait on, the items are sorted by recorded order, the preview session is aborted, and the
 * view model navigates to training.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using SkillReporter.Core.Infrastructure;
using SkillReporter.Core.Infrastructure.Events;
using SkillReporter.Core.Infrastructure.Extensions;
using SkillReporter.Core.Infrastructure.Messages;
using SkillReporter.Core.Models.Devices;
using SkillReporter.Core.Models.Devices.Manikins;
using SkillReporter.Core.Models.Enums;
using SkillReporter.Core.Presentation.Dialogs;
using SkillReporter.Core.Presentation.Localization;
using SkillReporter.Core.Presentation.Navigation.Parameters;
using SkillReporter.Core.Presentation.ViewModels.ArrangeManikins.Items;
using SkillReporter.Core.Presentation.ViewModels.Base;
using SkillReporter.Core.Services.Analytics;
using SkillReporter.Core.Services.Dialogs;
using SkillReporter.Core.Services.Manikins;
using SkillReporter.Core.Services.Runtime;
using SkillReporter.Core.Services.Sessions;
using SkillReporter.Core.Services.Settings;
using Xamarin.Forms.Internals;

namespace SkillReporter.Core.Presentation.ViewModels.ArrangeManikins
{
    public class ArrangeManikinsViewModel : BaseViewModel, IMvxViewModel<TrainingDevicesParameter>
    {
        private readonly IManikinsService manikinsService;
        private readonly IDialogService dialogService;
        private readonly ISessionsService sessionsService;
        private readonly ICrashAnalyticsService analyticsService;
        private readonly IMvxMessenger mvxMessenger;
        private readonly IRuntimeValuesService runtimeValuesService;
        private readonly ISettingService settingService;

        /// <summary>
        /// Loading dialog shown while the preview session starts; it is disposed by the using block
        /// and closed in the finally block.
        /// </summary>
        private LoadingSessionViewModel loadingSessionViewModel;

        /// <summary>
        /// Guards StartPreviewSession and StopPreviewSession. It is set before the first await, so
        /// an overlapping start returns early.
        /// </summary>
        private bool isPreviewSession;
        /// <summary>
        /// Keeps SubscribeToCharacteristics from subscribing the items twice;
        /// UnsubscribeToCharacteristics clears it.
        /// </summary>
        private bool isEventsSubscribe;
        /// <summary>
        /// Next list slot that a compressed manikin is moved into. It rises by one per compression
        /// and falls by one when a recorded Done manikin disconnects.
        /// </summary>
        private int currentIndex = 0;
        private string title = Resources.ArrangeManikinsView_Title;
        private MvxSubscriptionToken manikinCompressedMessageToken;
        private MvxSubscriptionToken updateDeviceStatusMessageToken;
        private TrainingNavigationType trainingNavigationType;
        /// <summary>
        /// Reports the from and to indexes of each Move made on ItemSource.
        /// </summary>
        public event EventHandler<ArrangeEventArgs> ItemMoved;

        public override string Title
        {
            get => title;
            set
            {
                // The ordinal comparison skips PropertyChanged when the title is unchanged.
                if (string.Equals(title, value, StringComparison.Ordinal))
                    return;

                title = value;
                RaisePropertyChanged(() => Title);
            }
        }

        public override string AnalyticsTitle => "Arrange Manikins View";

        /// <summary>
        /// Deferred LINQ query built in InitializeItemSource, so each Count or ElementAt call
        /// enumerates the connected manikins again.
        /// </summary>
        private IEnumerable<ManikinDevice> trainingDevices = new List<ManikinDevice>();
        /// <summary>
        /// Manikin ids in the order they were compressed, handed to
        /// runtimeValuesService.ArrangedManikinId before navigation.
        /// </summary>
        private IList<string> arrangeOrder = new List<string>();
        public MvxObservableCollection<IArrangeItem> ItemSource { get; } = new MvxObservableCollection<IArrangeItem>();

        public ArrangeManikinsViewModel(IManikinsService manikinsService,
                                        IDialogService dialogService,
                                        ISessionsService sessionsService,
                                        ICrashAnalyticsService analyticsService,
                                        IMvxMessenger mvxMessenger,
                                        IRuntimeValuesService runtimeValuesService,
                                        ISettingService settingService)
        {
            this.settingService = settingService;
            this.runtimeValuesService = runtimeValuesService;
            this.manikinsService = manikinsService;
            this.dialogService = dialogService;
            this.sessionsService = sessionsService;
            this.analyticsService = analyticsService;
            this.mvxMessenger = mvxMessenger;
        }

        /// <summary>
        /// MvvmCross calls Prepare before Initialize, so the navigation type is set before
        /// InitializeItemSource filters devices by it.
        /// </summary>
        public void Prepare(TrainingDevicesParameter parameter)
        {
            trainingNavigationType = parameter.TrainingNavigationType;
        }

        public override Task Initialize()
        {
            // Items must exist before the preview session starts, because protocol setup and
            // subscription iterate ItemSource.
            InitializeItemSource();
            // Not awaited, so Initialize completes while the session is still being set up.
            StartPreviewSession().Forget();

            return base.Initialize();
        }

        public override void ViewDisappeared()
        {
            StopPreviewSession().Forget();
            base.ViewDisappeared();
        }

        protected override void Subscribe()
        {
            manikinCompressedMessageToken = mvxMessenger.Subscribe<ManikinCompressedMessage>(OnManikinCompressedMessage);
            updateDeviceStatusMessageToken = mvxMessenger.Subscribe<UpdateDeviceStatusMessage>(OnUpdateDeviceStatusMessage);

            base.Subscribe();
        }

        protected override void Unsubscribe()
        {
            // Null checks let Unsubscribe run twice, or before Subscribe, without failing.
            if (manikinCompressedMessageToken != null)
            {
                mvxMessenger.Unsubscribe<ManikinCompressedMessage>(manikinCompressedMessageToken);
                manikinCompressedMessageToken.Dispose();
                manikinCompressedMessageToken = null;
            }

            if (updateDeviceStatusMessageToken != null)
            {
                mvxMessenger.Unsubscribe<UpdateDeviceStatusMessage>(updateDeviceStatusMessageToken);
                updateDeviceStatusMessageToken.Dispose();
                updateDeviceStatusMessageToken = null;
            }

            base.Unsubscribe();
        }

        private async Task StartPreviewSession()
        {
            try
            {
                if (isPreviewSession) return;

                try
                {
                    isPreviewSession = true;
                    // Setup order is protocols, then characteristic subscriptions, then session
                    // start, all while the loading dialog is shown.
                    using (loadingSessionViewModel = await dialogService.ShowLoadingSessionAsync(LoadingSessionType.SettingUp))
                    {
                        await SetProtocols();

                        await SubscribeToCharacteristics();

                        await sessionsService.StartSessionAsync(trainingDevices);
                    }
                }
                catch (Exception exception)
                {
                    // Resetting both flags lets a later start retry. The error is tracked, not
                    // rethrown.
                    isPreviewSession = false;
                    UnsubscribeToCharacteristics();

                    analyticsService.TrackError(exception);
                }
                finally
                {
                    // Closes the loading dialog whether setup succeeded or failed.
                    loadingSessionViewModel.GoBack.Execute();
                }
            }
            catch (Exception e)
            {
                // Errors from outside the inner handler are reported and then rethrown to the
                // Forget caller.
                AsyncErrorHandler.HandleException(e);
                throw;
            }
        }

        private async Task StopPreviewSession()
        {
            try
            {
                if (!isPreviewSession) return;

                try
                {
                    // The flag is cleared and characteristics are unsubscribed before the abort is
                    // awaited, so a failed abort still leaves the view model marked as stopped.
                    UnsubscribeToCharacteristics();

                    isPreviewSession = false;

                    await sessionsService.AbortSessionAsync(trainingDevices);
                }
                catch (Exception exception)
                {
                    analyticsService.TrackError(exception);
                }
            }
            catch (Exception e)
            {
                AsyncErrorHandler.HandleException(e);
                throw;
            }
        }

        private void InitializeItemSource()
        {
            var allConnectedManikins = manikinsService.GetConnectedManikins(runtimeValuesService.ConnectioneType);

            // Both modes drop Aed firmware and devices in DFU mode; HPCPR also drops Little
            // firmware.
            trainingDevices = trainingNavigationType == TrainingNavigationType.HPCPR
                  ? allConnectedManikins.Where(d => d.DeviceFirmwareType != DeviceFirmwareType.Aed &&
                                                    d.DeviceFirmwareType != DeviceFirmwareType.Little &&
                                                    !d.IsInDFUMode)
                  : allConnectedManikins.Where(d => d.DeviceFirmwareType != DeviceFirmwareType.Aed &&
                                                    !d.IsInDFUMode);

            for (var i = 0; i < trainingDevices.Count(); i++)
            {
                var item = new ArrangingManikinItemViewModel(trainingDevices.ElementAt(i), settingService, runtimeValuesService, mvxMessenger, sessionsService, manikinsService);

                // Only the first item starts out waiting for a compression; the others keep the
                // state the item constructor gives them.
                if (i == 0)
                    item.State = ArrangingManikinState.WaitingCompress;

                ItemSource.Add(item);
            }
        }

        private Task SubscribeToCharacteristics()
        {
            if (isEventsSubscribe)
                return Task.CompletedTask;

            isEventsSubscribe = true;

            // All items subscribe concurrently, and the task completes when every one has
            // finished.
            return Task.WhenAll(ItemSource.Select(item => item.SubscribeToCharacteristicsAsync()));
        }

        private void UnsubscribeToCharacteristics()
        {
            isEventsSubscribe = false;

            ItemSource.ForEach(item => item.UnsubscribeToCharacteristics());
        }

        private Task SetProtocols()
        {
            return Task.WhenAll(ItemSource.Select(item => item.InitializeProtocolAsync(ResuscitationProtocolType.Compressions)));
        }

        private void OnManikinCompressedMessage(ManikinCompressedMessage message)
        {
            // Worked example: with items [A,B,C] and currentIndex 0, a compression on B moves
            // index 1 to 0, giving [B,A,C] and ItemMoved(1,0), and then currentIndex becomes 1.
            var compressedItem = ItemSource.FirstOrDefault(i => i.Id == message.ManikinId);
            var compressedItemIndex = ItemSource.IndexOf(compressedItem);

            arrangeOrder.Add(compressedItem.Id);

            if (compressedItemIndex != currentIndex)
            {
                ItemSource.Move(compressedItemIndex, currentIndex);
                ItemMoved?.Invoke(this, new ArrangeEventArgs(compressedItemIndex, currentIndex));
            }

            currentIndex++;

            WaitForNextManikin();
        }

        private void WaitForNextManikin()
        {
            // Takes the first item, in list order, whose state is neither Done nor Disconnected
            // and marks it as the one to compress next.
            var item = ItemSource.FirstOrDefault(d => d.State != ArrangingManikinState.Done && d.State != ArrangingManikinState.Disconnected);

            if (item != null)
            {
                item.State = ArrangingManikinState.WaitingCompress;
                return;
            }

            // With no item left to wait on, navigation happens only if the service still reports
            // at least one connected manikin; this is a fresh query, not trainingDevices.
            var manikinCount = manikinsService.GetConnectedManikins(runtimeValuesService.ConnectioneType).Count();
            if (manikinCount > 0)
            {
                // Each item's sort key is its position in arrangeOrder; unrecorded ids get 100 and
                // so sort after it. For example, arrangeOrder [B,A] with items [B,A,C] gives keys
                // 0, 1 and 100. OrderBy is stable, so unrecorded items keep their relative order.
                var sortedItemSource = ItemSource.OrderBy(d =>
                {
                    var index = arrangeOrder.IndexOf(d.Id);
                    return index < 0 ? 100 : index;
                });

                // Replaces the collection contents with the sorted sequence.
                ItemSource.SwitchTo(sortedItemSource);

                NavigateToTraining().Forget();
            }
        }

        private void OnUpdateDeviceStatusMessage(UpdateDeviceStatusMessage message)
        {
            var disconnectedManikin = ItemSource.FirstOrDefault(i => i.Id == message.Device.Id);

            // Only the Disappeared state counts; messages about devices not in ItemSource are
            // ignored.
            if (disconnectedManikin != null && message.Device.State == DeviceState.Disappeared)
            {
                DisconnectedManikin(disconnectedManikin);
            }
        }

        private void DisconnectedManikin(IArrangeItem itemViewModel)
        {
            // The previous state is read before it is overwritten, because it decides the
            // bookkeeping below.
            var itemState = itemViewModel.State;
            itemViewModel.State = ArrangingManikinState.Disconnected;

            var index = ItemSource.IndexOf(itemViewModel);
            var lastItemIndex = ItemSource.Count - 1;

            // Disconnected items go to the end. For example, with three items, index 0 moves to 2
            // and ItemMoved(0,2) is raised.
            if (index != lastItemIndex)
            {
                ItemSource.Move(index, lastItemIndex);
                ItemMoved?.Invoke(this, new ArrangeEventArgs(index, lastItemIndex));
            }

            // A recorded Done item frees its slot. For example, [B(Done),A,C] with currentIndex 1
            // becomes [A,C,B] with arrangeOrder empty and currentIndex 0, so the next compression
            // lands at index 0.
            if (itemState == ArrangingManikinState.Done && arrangeOrder.Contains(itemViewModel.Id))
            {
                arrangeOrder.Remove(itemViewModel.Id);
                currentIndex--;
            }

            // If the lost item was the one being waited on, another is chosen, or navigation
            // starts when none remains.
            if (itemState == ArrangingManikinState.WaitingCompress)
                WaitForNextManikin();
        }

        private async Task NavigateToTraining()
        {
            try
            {
                // IsBusy covers both the session abort and the navigation, and the finally block
                // resets it.
                IsBusy = true;
                await StopPreviewSession();

                runtimeValuesService.ArrangedManikinId = arrangeOrder;

                // An unmatched navigation type navigates nowhere, but the preview session is still
                // stopped and the order still stored.
                switch (trainingNavigationType)
                {
                    case TrainingNavigationType.CPR:
                        // Plain CPR uses the protocol from settings; the other two types use a
                        // fixed protocol.
                        await NavigateToTraining(settingService.SessionProtocolType);
                        break;
                    case TrainingNavigationType.HPCPR:
                        await NavigateToTraining(ResuscitationProtocolType.HPCPR);
                        break;
                    case TrainingNavigationType.Compressions:
                        await NavigateToTraining(ResuscitationProtocolType.Compressions);
                        break;
                    default: break;
                }
            }
            catch (Exception e)
            {
                AsyncErrorHandler.HandleException(e);
                throw;
            }
            finally
            {
                IsBusy = false;
            }
        }

        private Task NavigateToTraining(ResuscitationProtocolType protocol)
        {
            // When sessions start on the first compression, the auto-training route is used;
            // otherwise the regular training route is used.
            return settingService.SessionStartType == SessionStartType.OnFirstCompression
                ? NavigationService.NavigateAutoTrainingAsync(protocol)
                : NavigationService.NavigateTrainingAsync(protocol);
        }
    }
}
