namespace Zalrevel.LifeDesign.XamarinQcpr.Components.Common
{
    /// <summary>
    /// Limits of one measured value: its good range, the top of its scale and the thresholds
    /// that count as an event and as a good release.
    /// </summary>
    public class Limits
    {
        public int LowerLimit { get; set; }
        public int UpperLimit { get; set; }
        public int MaxLimit { get; set; }
        public int MinimumValueForEventDetection { get; set; }
        public int MinimumValueForGoodRelease { get; set; }
    }
}
