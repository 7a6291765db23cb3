/*
 * Aspects of session setup: protocol, cycle and guideline.
 */
namespace SkillReporter.Core.Models.Enums {
    public enum SessionConfiguration {

        Protocol,
        Cycle,
        Guideline
    }
}
