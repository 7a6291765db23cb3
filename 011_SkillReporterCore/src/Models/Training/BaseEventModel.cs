/*
 * An abstract base that gives the training event models one shared long StartTime.
 */
namespace SkillReporter.Core.Models.Training
{
    public abstract class BaseEventModel
    {
        public long StartTime { get; set; }
    }
}
