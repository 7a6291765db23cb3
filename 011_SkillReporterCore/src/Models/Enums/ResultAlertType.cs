/*
 * Outcome of warning and prompt dialogs: None, Positive or Negative.
 */
namespace SkillReporter.Core.Models.Enums {
    public enum ResultAlertType {

        None,
        Positive,
        Negative
    }
}
