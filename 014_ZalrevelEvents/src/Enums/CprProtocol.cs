namespace Zalrevel.Events.Models.Enums
{
    /// <summary>
    /// Training protocol of a session.
    /// </summary>
    public enum CprProtocol
    {
        NormalCPR,
        HPCPR,
        CCLSCPR,
        VentilationSimulation,
        Choking
    }
}
