namespace Zalrevel.Events.Enums
{
    /// <summary>
    /// How a session is scored.
    /// </summary>
    public enum ScoringMode
    {
        Training
    }
}
