/*
 * When a session begins: immediately, or on the first compression.
 */
namespace SkillReporter.Core.Models.Enums {
    public enum SessionStartType {

        Immediately,
        OnFirstCompression
    }
}
