/*
 * Progress of each manikin while arranging, held in IArrangeItem.State.
 */
namespace SkillReporter.Core.Models.Enums {
    public enum ArrangingManikinState {

        Waiting,
        WaitingCompress,
        Done,
        Disconnected,
    }
}
