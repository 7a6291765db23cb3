/*
 * Battery levels, from Full at 0 down to Critical at 4.
 */
namespace SkillReporter.Core.Models.Devices
{
    public enum DeviceBatteryState
    {
        Full,
        High,
        Medium,
        Low,
        Critical
    }
}
