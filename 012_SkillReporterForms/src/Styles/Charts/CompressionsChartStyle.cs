/*
 * Draws only path lines. Each CompressionPathModel is styled before the base renderer draws it:
 * good paths are solid green, others are dashed orange, and both use a 3-unit stroke. Points,
 * areas and path points are hidden, and lines get round caps with easing percentage 1.
 */
using SkillReporter.Core.Infrastructure.Helpers;
using SkillReporter.Core.Models.Charts;
using Zalrevel.Life.Charts;
using Zalrevel.Life.Charts.Abstractions;
using SkiaSharp;

namespace SkillReporter.Forms.Styles.Charts
{
    public class CompressionsChartStyle : BaseCompressionChartStyle
    {
        private const float DashesInterval = 3F;
        private const float PathLineWidth = 3F;

        /// <summary>
        /// Dash pattern of 2 on and 2 off. DashesInterval 3 is passed as the dash phase, which
        /// shifts where the pattern starts.
        /// </summary>
        private static readonly float[] DashesSet = { 2F, 2F };

        public CompressionsChartStyle()
        {
            Initialize();
        }

        protected override void DefaultChartPathRenderer(IChartDrawingContext drawingContext, IChartPath path)
        {
            if (path is CompressionPathModel compressionPath)
            {
                if (compressionPath.IsGood)
                {
                    // These style properties stay on the shared style after this call, so a path
                    // of another type is drawn with whatever the last compression path set.
                    PathLineEffect = null;
                    PathLineColor = StyleHelper.GetColor("Green");
                }
                else
                {
                    PathLineEffect = SKPathEffect.CreateDash(DashesSet, DashesInterval);
                    PathLineColor = StyleHelper.GetColor("Orange");
                }

                PathLineStrokeWidth = PathLineWidth;
            }

            base.DefaultChartPathRenderer(drawingContext, path);
        }

        private void Initialize()
        {
            IsPointsVisible = false;
            IsAreasVisible = false;
            IsPathVisible = true;
            IsPathPointsVisible = false;
            IsPathLineVisible = true;
            PathLineStrokeCap = SKStrokeCap.Round;
            PathLineEasingPercentage = 1F;
        }
    }
}
