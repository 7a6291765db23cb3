/*
 * Per-session result state for multi-session results; None is the zero default.
 */
namespace SkillReporter.Core.Models.Enums {
    public enum MultiSessionResultState {

        None,
        Result,
        NoResult,
        NotConnected,
    }
}
