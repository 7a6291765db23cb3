/*
 * Session lifecycle, from None through preview and start to Stopped.
 */
namespace SkillReporter.Core.Models.Enums
{
    public enum SessionState
    {
        None,
        PreviewInitializing,
        Preview,
        Starting,
        Started,
        Stopping,
        Stopped
    }
}
