using Zalrevel.Events.Models.Enums;

namespace SkillReporter.Core.Services.Analytics
{
    /// <summary>
    /// Interaction and event kinds that analytics calls share.
    /// </summary>
    public static class AppCenterConstants
    {
        public static class Interactions
        {
            /// <summary>
            /// Button clicks are recorded as ButtonClicked interactions.
            /// </summary>
            public const InteractionType Button = InteractionType.ButtonClicked;
        }

        public static class EventType
        {
            /// <summary>
            /// The enum is fully qualified because this nested class of the same name would hide
            /// it.
            /// </summary>
            public const Zalrevel.Events.Models.Enums.EventType Regular = Zalrevel.Events.Models.Enums.EventType.UserInteraction;
        }
    }
}
