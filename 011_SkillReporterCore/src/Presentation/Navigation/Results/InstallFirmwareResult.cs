/*
 * Reports as a single flag whether firmware got installed. The constructor sets it once.
 */
namespace SkillReporter.Core.Presentation.Navigation.Results
{
    public class InstallFirmwareResult : IResult
    {
        public bool IsInstalledFirmware { get; }

        public InstallFirmwareResult(bool isInstalledFirmware)
        {
            IsInstalledFirmware = isInstalledFirmware;
        }
    }
}
