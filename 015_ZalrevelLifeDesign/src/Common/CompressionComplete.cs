namespace Zalrevel.LifeDesign.XamarinQcpr.Components.Common
{
    /// <summary>
    /// The end of one compression as the compression stack shows it.
    /// </summary>
    public class CompressionComplete
    {
        public int MaxCompressionDepth { get; set; }
        public bool IncompleteRelease { get; set; }
    }
}
