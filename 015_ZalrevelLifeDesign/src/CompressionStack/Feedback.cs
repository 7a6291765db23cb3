using Zalrevel.LifeDesign.XamarinQcpr.Components.CompressionStack.Model.Enums;

namespace Zalrevel.LifeDesign.XamarinQcpr.Components.CompressionStack.Model.Enums
{
    /// <summary>
    /// Warning the compression stack shows about the hands.
    /// </summary>
    public enum CompressionStackFeedback
    {
        HandsReleased,
        HandsOff,
        HandsMoreGentle
    }
}

namespace Zalrevel.LifeDesign.XamarinQcpr.Components.CompressionStack.Abstractions
{
    /// <summary>
    /// A warning for the compression stack and how strong it is.
    /// </summary>
    public interface IFeedback
    {
        CompressionStackFeedback CompressionStackFeedback { get; }

        int FeedbackLevel { get; }
    }
}
