/*
 * Depth units; Default is the last member (2), and the zero value is Millimeters.
 */
namespace SkillReporter.Core.Models.Enums {
    public enum DepthUnits {

        Millimeters,
        Inches,
        Default
    }
}
