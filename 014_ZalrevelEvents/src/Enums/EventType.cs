namespace Zalrevel.Events.Models.Enums
{
    /// <summary>
    /// Kind of an analytics event.
    /// </summary>
    public enum EventType
    {
        /// <summary>
        /// Members use implicit values in alphabetical order. Inserting or reordering one shifts
        /// the number of every later member wherever numbers are stored or sent.
        /// </summary>
        Action,
        ApplicationOpen,
        Click,
        ClickedOnApplicationLogInOut,
        Command,
        Completed,
        Count,
        Debug,
        Disappearing,
        Display,
        FrontEnd,
        Info,
        ManikinConnected,
        ManikinDisconnect,
        ManikinLifetime,
        OnChanged,
        Other,
        Page,
        Scenario,
        Screen,
        SetUp,
        Start,
        SuccessfulFinish,
        TrainingSessionEnd,
        TrainingSessionStart,
        Transform,
        UiInteraction,
        Usage,
        UserInteraction,
        Ventilation
    }
}
