using Zalrevel.Mobile.SSJEventWriter.SSJFileGenerator.ModelAbstractions.LifeTimeData;

namespace Zalrevel.Mobile.SSJEventWriter.SSJFileGenerator.Models.LifeTime
{
    /// <summary>
    /// Each statistics group is null until set.
    /// </summary>
    public class LifeTimeData : ILifetimeData
    {
        public CprStatistics CprStatistics { get; set; }
        public DisposableBatteryStatistics DisposableBatteryStatistics { get; set; }
        public RunTimeStatistics RunTimeStatistics { get; set; }
    }

    public class CprStatistics
    {
        public int CompressionsCounter { get; set; }
        public int VentilationsCounter { get; set; }
    }

    /// <summary>
    /// Unlike the other lifetime counters, these are nullable, so an unreported value differs from
    /// zero.
    /// </summary>
    public class DisposableBatteryStatistics
    {
        public int? BatteryChangeCounter { get; set; }
        public int? CriticalBatteryLevelCounter { get; set; }
    }

    /// <summary>
    /// Runtimes are minutes, split between adapter and battery power.
    /// </summary>
    public class RunTimeStatistics
    {
        public int PowerOnCounter { get; set; }
        public int RuntimeAdapterMinutes { get; set; }
        public int RuntimeBatteriesMinutes { get; set; }
    }
}
