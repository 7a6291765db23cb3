/*
 * Represents one manikin in the learner's device list. It turns the BLE battery fraction into a
 * percent and opens the device info dialog. On connect it waits for the manikins service to
 * connect the device, then raises change notifications for the connection-status properties and
 * records a click event.
 */
using System;
using System.Threading.Tasks;
using SkillReporter.Core.Infrastructure;
using SkillReporter.Core.Models.Devices;
using SkillReporter.Core.Models.Enums;
using SkillReporter.Core.Presentation.ViewModels.Base.Items;
using SkillReporter.Core.Services.Analytics;

namespace SkillReporter.Core.Presentation.ViewModels.Learner.Items
{
    public class LearnerManikinItemViewModel : BaseDeviceItemViewModel
    {
        #region Constructors

        public LearnerManikinItemViewModel(ConnectionDeviceType connectionDeviceType,
                                           ZalrevelDevice device,
                                           bool isEnable,
                                           string analyticTitle) : base(connectionDeviceType, device, isEnable, analyticTitle)
        {
        }

        #endregion

        #region Properties

        /// <summary>
        /// The device reports a fraction, so 0.85 becomes 85; with no BLE device the result is 0.
        /// </summary>
        public override double BatteryLevelPercent => Device.BleDevice?.BatteryLevelPercent * 100 ?? 0;

        #endregion

        #region Actions

        /// <summary>
        /// The dialog gets InitializeOptionItems as a delegate, not as the result of calling it.
        /// </summary>
        protected override Task ShowDeviceInfoAsync() => DialogService.ShowDeviceInfoAsync(Device, InitializeOptionItems);

        protected override async Task OnDeviceConnectAsync()
        {
            await ManikinsService.ConnectDeviceAsync(Device);

            // These run only after the connect call completes, so bindings read the updated state;
            // if connecting throws, both notifications and the analytic event are skipped.
            await RaisePropertyChanged(nameof(IsConnectedFailed));
            await RaisePropertyChanged(nameof(ManikinConnectionStatus));

            AnalyticProvider.TrackEvent(AnalyticTitle, Zalrevel.Events.Models.Enums.InteractionType.Click, "Connect Button", Zalrevel.Events.Models.Enums.EventType.Info);
        }

        #endregion
    }
}
