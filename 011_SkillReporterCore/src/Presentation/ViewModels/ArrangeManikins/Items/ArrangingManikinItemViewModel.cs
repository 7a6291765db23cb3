/*
 * A sensor manikin entry in the arrange list. It waits for a compression and then reports itself
 * through the messenger. The base class stores each incoming compression. This override turns the
 * first non-null compression, arriving while the state is not Done or Disconnected, into the Done
 * state and publishes a ManikinCompressedMessage carrying this item and its Id. Protocol setup
 * converts the chosen resuscitation protocol, using the chest-compression target setting, and
 * hands it to the session helper for this manikin.
 */
using MvvmCross.Plugin.Messenger;
using System.Threading.Tasks;
using SkillReporter.Core.Models.Devices.Manikins;
using SkillReporter.Core.Models.Enums;
using SkillReporter.Core.Presentation.ViewModels.Base.Items;
using SkillReporter.Core.Infrastructure.Helpers;
using SkillReporter.Core.Infrastructure.Messages;
using Zalrevel.LifeDesign.XamarinQcpr.Components.Common;
using SkillReporter.Core.Services.Settings;
using SkillReporter.Core.Services.Runtime;
using SkillReporter.Core.Infrastructure.Extensions;
using SkillReporter.Core.Services.Sessions;
using SkillReporter.Core.Services.Manikins;

namespace SkillReporter.Core.Presentation.ViewModels.ArrangeManikins.Items
{
    public class ArrangingManikinItemViewModel : BaseSensorManikinItemViewModel, IArrangeItem
    {
        private readonly IMvxMessenger mvxMessenger;

        private ArrangingManikinState state;
        public ArrangingManikinState State
        {
            get => state;
            set
            { 
                if (state == value)
                    return;
                SetProperty(ref state, value);
            }
        }

        /// <summary>
        /// The base setter runs first, so the compression data is stored even when the state check
        /// below returns early.
        /// </summary>
        public override CompressionComplete CompressionComplete
        {
            get => base.CompressionComplete;
            set
            {
                base.CompressionComplete = value;
                // The first compression on a manikin still to be arranged puts it next in the order.
                if (value == null || State == ArrangingManikinState.Done || State == ArrangingManikinState.Disconnected)
                    return;

                // Done is set before publishing, so later compressions return early and the
                // message goes out once while the state stays Done.
                State = ArrangingManikinState.Done;
                mvxMessenger.Publish(new ManikinCompressedMessage(this, Id));
            }
        }


        public ArrangingManikinItemViewModel(
            ManikinDevice manikin,
            ISettingService settingService,
            IRuntimeValuesService runtimeValues,
            IMvxMessenger mvxMessenger,
            ISessionsService sessionService,
            IManikinsService manikinsService) : base(manikin, settingService, runtimeValues, sessionService, manikinsService)
        {
            this.mvxMessenger = mvxMessenger;
            // Waiting is the state that lets the first compression publish the message.
            State = ArrangingManikinState.Waiting;
            SetDefaultData();
        }

        public Task InitializeProtocolAsync(ResuscitationProtocolType protocolType)
        {
            // The conversion depends on the current ChestCompressionTarget setting, so the
            // protocol sent follows that setting at the moment of the call.
            return SessionHelper.SetProtocolAsync(Manikin,
                protocolType.ToBleCprProtocolEnum(SettingsService.ChestCompressionTarget));
        }

    }
}
