/*
 * Represents one manikin while manikins are arranged: it exposes an id and a settable
 * ArrangingManikinState, prepares a protocol, and pairs an async characteristic subscription with
 * a synchronous unsubscribe.
 */
using System.Threading.Tasks;
using SkillReporter.Core.Models.Enums;
using SkillReporter.Core.Models.Training;

namespace SkillReporter.Core.Presentation.ViewModels.ArrangeManikins.Items
{
    public interface IArrangeItem
    {
        string Id { get; }

        ArrangingManikinState State { get; set; }

        Task SubscribeToCharacteristicsAsync();

        void UnsubscribeToCharacteristics();

        Task InitializeProtocolAsync(ResuscitationProtocolType protocolType);
    }
}
