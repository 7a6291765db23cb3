/*
 * Values are ordinal, so TenMinutes is 5 rather than 10, and Manual is 6.
 */
namespace SkillReporter.Core.Models.Enums {
    public enum SessionTimeType {

        OneMinute,
        TwoMinutes,
        ThreeMinutes,
        FourMinutes,
        FiveMinutes,
        TenMinutes,
        Manual
    }
}
