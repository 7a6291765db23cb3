using SkillReporter.Core.Infrastructure.Extensions;
using SkillReporter.Core.Models.Enums;
using SkillReporter.Core.Models.Training;

namespace SkillReporter.Core.Models
{
    /// <summary>
    /// A training hint whose title and description come from its hint type, with the description
    /// filled in from the session model.
    /// </summary>
    public class ImprovementTip
    {
        public SKNGHintType Type { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public bool IsGood
            => Type == SKNGHintType.Good;

        /// <summary>
        /// Title and Description are computed only here, so changing Type later updates IsGood but
        /// leaves the texts unchanged.
        /// </summary>
        public ImprovementTip(TraningSessionDataModel model, SKNGHintType type)
        {
            Type = type;
            Title = type.ToTitle();
            Description = type.ToDescription(model);
        }
    }
}
