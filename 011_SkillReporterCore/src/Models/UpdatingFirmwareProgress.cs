/*
 * An immutable snapshot of a firmware update: a progress number with version and module strings,
 * all fixed by the constructor with no range check.
 */
namespace SkillReporter.Core.Models
{
    public class UpdatingFirmwareProgress
    {
        public int Progress { get; }
        public string Version { get; }
        public string Module { get; }

        public UpdatingFirmwareProgress(int progress, string version, string module)
        {
            Progress = progress;
            Version = version;
            Module = module;
        }
    }
}
