using System.ComponentModel;

namespace JsonEvents.CPREvents.Enums
{
    /// <summary>
    /// Kind of an analytics event; the Description is the event_type text.
    /// </summary>
    public enum EventType
    {
        /// <summary>
        /// The event_type text comes from Description, not from the member name. Members can be
        /// renamed, but these strings must stay as they are.
        /// </summary>
        [Description("manikin_connection")]
        ManikinConnection,

        [Description("manikin_disconnection")]
        ManikinDisconnection,

        [Description("training_session")]
        TrainingSession,

        [Description("dfu")]
        Dfu,

        [Description("user_interaction")]
        UserInteraction,

        [Description("error")]
        Error,
    }

    public enum SessionEvaluation
    {
        Passed,
        Failed,
    }

    public enum SessionType
    {
        Training,
        Assessment,
    }
}
