using Zalrevel.Events.Models.Common;

namespace Zalrevel.Events.Models
{
    /// <summary>
    /// Event payloads built from the Common types; any part not assigned stays null.
    /// </summary>
    public class ApplicationSessionStart
    {
        public Application Application { get; set; }
        public Device Device { get; set; }
    }

    public class ManikinConnected
    {
        public Context Context { get; set; }
        public Manikin Manikin { get; set; }
    }

    public class ManikinDisconnect
    {
        public Context Context { get; set; }
        /// <summary>
        /// Reads false unless set, so an unset value cannot be told apart from a disconnect not
        /// made by the user.
        /// </summary>
        public bool IsDisconnectedFromUser { get; set; }
    }

    public class ManikinLifetime
    {
        public Context Context { get; set; }
        public Manikin Manikin { get; set; }
        public ManikinLifetimeMetrics ManikinLifetimeMetrics { get; set; }
    }

    public class TrainingSessionStart
    {
        public Context Context { get; set; }
        public Manikin Manikin { get; set; }
        public TrainingSession TrainingSession { get; set; }
    }

    /// <summary>
    /// Repeats the start event's Context, Manikin and TrainingSession, and adds settings, score and
    /// statistics.
    /// </summary>
    public class TrainingSessionEnd
    {
        public Context Context { get; set; }
        public Manikin Manikin { get; set; }
        public TrainingSession TrainingSession { get; set; }
        public CprSettings CprSettings { get; set; }
        public CprScore CprScore { get; set; }
        public CprTrainingStatistics CprTrainingStatistics { get; set; }
    }

    public class UserInteraction
    {
        public string PageContext { get; set; }
        public string PageElementName { get; set; }
        public Context Context { get; set; }
        public UserInteractionTransitionData TransitionData { get; set; }
    }
}
