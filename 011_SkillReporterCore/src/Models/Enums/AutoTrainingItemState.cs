/*
 * Stages of an auto-training item: WaitingCompress, Session and Result.
 */
namespace SkillReporter.Core.Models.Enums {
    public enum AutoTrainingItemState {

        WaitingCompress,
        Session,
        Result
    }
}
