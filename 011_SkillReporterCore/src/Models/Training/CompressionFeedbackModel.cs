/*
 * Pairs a compression stack feedback value with an integer level to meet IFeedback; nothing here
 * restricts the level's range.
 */
using Zalrevel.LifeDesign.XamarinQcpr.Components.CompressionStack.Abstractions;
using Zalrevel.LifeDesign.XamarinQcpr.Components.CompressionStack.Model.Enums;

namespace SkillReporter.Core.Models.Training
{
    public class CompressionFeedbackModel : IFeedback
    {
        public CompressionStackFeedback CompressionStackFeedback { get; set; }
        
        public int FeedbackLevel { get; set; }
    }
}
