/*
 * An AED entry in the manikin-arranging list. It holds the device and tracks two values: whether
 * the AED has been pressed and the arranging state. It combines them into two availability flags
 * for the view. The protocol and characteristic members do nothing and complete at once.
 */
using System.Threading.Tasks;
using SkillReporter.Core.Models.Devices.Aed;
using SkillReporter.Core.Models.Enums;
using SkillReporter.Core.Presentation.ViewModels.Base.Items;

namespace SkillReporter.Core.Presentation.ViewModels.ArrangeManikins.Items
{
    public class ArrangingAedManikinItemViewModel : BaseItemViewModel, IArrangeItem
    {
        private bool isAedPressed;
        private ArrangingManikinState state;

        public AedDevice Aed { get; }
        /// <summary>
        /// Both availability flags read this value, so a real change raises change notifications
        /// for them too.
        /// </summary>
        public bool IsAedPressed
        {
            get => isAedPressed;
            set
            {
                if (isAedPressed == value)
                    return;

                if (SetProperty(ref isAedPressed, value))
                {
                    RaisePropertyChanged(nameof(IsAedAndCompressionAvailable));
                    RaisePropertyChanged(nameof(IsAedCompressAvailable));
                }
            }
        }

        public ArrangingManikinState State
        {
            get => state;
            set
            {
                if (state == value)
                    return;

                // Notifications for the derived flags are raised unconditionally here, because the
                // equality check above has already ruled out a no-op set.
                SetProperty(ref state, value);
                RaisePropertyChanged(nameof(IsAedAndCompressionAvailable));
                RaisePropertyChanged(nameof(IsAedCompressAvailable));
            }
        }

        /// <summary>
        /// True only before the AED is pressed while the state is WaitingCompress; for example, an
        /// unpressed AED in WaitingCompress gives true, and pressing it turns this false.
        /// </summary>
        public bool IsAedAndCompressionAvailable => !IsAedPressed && State == ArrangingManikinState.WaitingCompress;
        /// <summary>
        /// Same rule as above, but for the Done state; a pressed AED makes both flags false
        /// whatever the state.
        /// </summary>
        public bool IsAedCompressAvailable => !IsAedPressed && State == ArrangingManikinState.Done;

        public string Id => Aed.Id;


        public ArrangingAedManikinItemViewModel(AedDevice aed)
        {
            Aed = aed;
            // Starting in Waiting keeps both flags false until the state moves on.
            State = ArrangingManikinState.Waiting;
        }

        /// <summary>
        /// There is no protocol to set on the AED, so this returns an already completed task.
        /// </summary>
        public Task InitializeProtocolAsync(ResuscitationProtocolType protocolType)
        {
            return Task.CompletedTask;
        }

        public Task SubscribeToCharacteristicsAsync()
        {
            return Task.CompletedTask;
        }

        public void UnsubscribeToCharacteristics()
        { }
    }
}
