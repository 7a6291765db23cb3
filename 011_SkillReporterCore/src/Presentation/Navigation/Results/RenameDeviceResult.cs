/*
 * Reports whether the device was renamed. Unlike the other results here, its flag is publicly
 * settable.
 */
namespace SkillReporter.Core.Presentation.Navigation.Results
{
    public class RenameDeviceResult : IResult
    {
        public bool IsRenamed { get; set; }

        public RenameDeviceResult(bool isRenamed)
        {
            IsRenamed = isRenamed;
        }
    }
}
