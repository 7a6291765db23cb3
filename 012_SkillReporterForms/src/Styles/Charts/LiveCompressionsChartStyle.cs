/*
 * Draws live compression traces with its own reusable SKPaint and SKPath instead of the base path
 * renderer. Each CompressionPathModel sets the paint colour and dash pattern. When the path is an
 * AsyncSafeChartPath with a visible point list and the context is present, its points are built
 * into a path and drawn; compression traces go through ChartHelper.CreateSpline first. Paths of
 * other types draw nothing here. The paint and path are created in Initialize during construction
 * and released by Dispose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SkillReporter.Core.Infrastructure.Helpers;
using SkillReporter.Core.Models.Charts;
using SkillReporter.Forms.Controls;
using Zalrevel.Life.Charts;
using Zalrevel.Life.Charts.Abstractions;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;

namespace SkillReporter.Forms.Styles.Charts
{
    public class LiveCompressionsChartStyle : BaseCompressionChartStyle, IMaskWithTreshold, IDisposable
    {
        #region BindableProperties

        public float GoodReleaseThresholdYValue
        {
            get => (float)GetValue(GoodReleaseThresholdYValueProperty);
            set => SetValue(GoodReleaseThresholdYValueProperty, value);
        }

        #endregion BindableProperties

        /// <summary>
        /// Passed to CreateDash as the phase, so the 10-on, 10-off pattern starts 20 units in.
        /// </summary>
        private const float DashesInterval = 20F;
        private const float MaskHeight = 29F;
        private const float PathLineWidth = 2F;

        /// <summary>
        /// DashesSet is static, so it is set before this instance initializer runs, even though it
        /// is declared further down.
        /// </summary>
        private readonly SKPathEffect dashedEffect = SKPathEffect.CreateDash(DashesSet, DashesInterval);
        /// <summary>
        /// Built once in Initialize and changed per path, so it keeps the last path's colour and
        /// dash between renders.
        /// </summary>
        private SKPaint paint;
        private SKPath path;
        private static readonly float[] DashesSet = { 10F, 10F };

        public LiveCompressionsChartStyle()
        {
            Initialize();
        }

        /// <summary>
        /// Releases the paint and path made in Initialize; the style must not render again after
        /// this.
        /// </summary>
        public void Dispose()
        {
            paint.Dispose();
            path.Dispose();
        }

        protected override void DefaultChartPathRenderer(IChartDrawingContext drawingContext, IChartPath path)
        {
            if (path is CompressionPathModel compressionPath)
            {
                if (compressionPath.IsGood)
                {
                    paint.PathEffect = null;
                    paint.Color = StyleHelper.GetColor("Green").ToSKColor();
                }
                else
                {
                    paint.PathEffect = dashedEffect;
                    paint.Color = StyleHelper.GetColor("Orange").ToSKColor();
                }

                // Drawing needs the visible-point snapshot from AsyncSafeChartPath; any other path
                // implementation is styled here but not drawn.
                if (path is AsyncSafeChartPath asyncPath && asyncPath.VisiblePointsAsyncSafe != null && drawingContext != null)
                {
                    // More than 100 visible points are reduced to the first and last, so 250
                    // points become a single segment from end to end.
                    if (asyncPath.VisiblePointsAsyncSafe.Count > 100)
                    {
                        var firstPoint = asyncPath.VisiblePointsAsyncSafe.FirstOrDefault();
                        var lastPoint = asyncPath.VisiblePointsAsyncSafe.LastOrDefault();

                        var asyncPoints = new List<IChartPoint> { firstPoint, lastPoint };

                        // Return here so the full point list is not drawn as well.
                        DrawPathLine(asyncPoints, drawingContext, compressionPath.IsCompression);

                        return;
                    }

                    DrawPathLine(asyncPath.VisiblePointsAsyncSafe, drawingContext, compressionPath.IsCompression);
                }
            }
        }

        private static void OnGoodReleaseThresholdYValueChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var ctrl = bindable as LiveCompressionsChartStyle;
            ctrl.GoodReleaseThresholdYValue = (float)newValue;
        }

        #region Private Methods

        /// <summary>
        /// Rebuilds the shared path from scratch, mapping each point's Position and Value through
        /// MapValueToPosition, and strokes it with the current paint.
        /// </summary>
        private void DrawPathLine(
            IReadOnlyCollection<IChartPoint> pathPoints,
            IChartDrawingContext chartDrawingContext,
            bool isCompression = false)
        {
            if (!IsPathLineVisible) return;

            // A single point cannot form a segment, so nothing is drawn.
            if (pathPoints.Count() < 2) return;

            // Clears the previous trace, because the same SKPath is reused on every call.
            path.Reset();

            path.MoveTo(
                chartDrawingContext.MapValueToPosition(pathPoints.First().Position),
                chartDrawingContext.MapValueToPosition(pathPoints.First().Value));

            for (var i = 1; i < pathPoints.Count; i++)
            {
                var point = pathPoints.ElementAt(i);
                var x = chartDrawingContext.MapValueToPosition(point.Position);
                var y = chartDrawingContext.MapValueToPosition(point.Value);

                switch (PathLineShape)
                {
                    case ChartPathLineShape.Line:
                        path.LineTo(x, y);
                        break;
                    case ChartPathLineShape.Cubic:
                        // Control points ease horizontally. From (0,10) to (100,50) with easing 1,
                        // they are (50,10) and (50,50), which gives an S-shaped step.
                        var x0 = path.LastPoint.X;
                        var y0 = path.LastPoint.Y;
                        var delta = x - x0;
                        var x1 = x0 + PathLineEasingPercentage * delta / 2;
                        var y1 = y0;
                        var x2 = x - PathLineEasingPercentage * delta / 2;
                        var y2 = y;
                        path.CubicTo(x1, y1, x2, y2, x, y);
                        break;
                    default:
                        path.LineTo(x, y);
                        break;
                }
            }

            if (isCompression)
            {
                // The spline is built from the points of the path just made and disposed once it
                // has been drawn.
                using (var pathCopy = ChartHelper.CreateSpline(null, path.Points))
                {
                    chartDrawingContext.Canvas.DrawPath(pathCopy, paint);
                }
            }
            else
            {
                chartDrawingContext.Canvas.DrawPath(path, paint);
            }
        }

        /// <summary>
        /// The paint takes colour, stroke cap and effect from the base properties as they are at
        /// construction. Later changes reach it only through DefaultChartPathRenderer.
        /// </summary>
        private void Initialize()
        {
            IsPointsVisible = false;
            IsAreasVisible = false;
            IsPathVisible = true;
            IsPathPointsVisible = false;
            IsPathLineVisible = true;
            // With Line shape set here, the cubic branch in DrawPathLine runs only if
            // PathLineShape is changed later.
            PathLineShape = ChartPathLineShape.Line;
            PathLineStrokeWidth = PathLineWidth;

            paint = new SKPaint
            {
                Style = SKPaintStyle.Stroke,
                Color = PathLineColor.ToSKColor(),
                StrokeWidth = PathLineStrokeWidth,
                StrokeCap = PathLineStrokeCap,
                IsAntialias = true,
                PathEffect = PathLineEffect
            };

            path = new SKPath();
        }

        #endregion Private Methods

        #region BindableProperties

        public static readonly BindableProperty GoodReleaseThresholdYValueProperty =
            BindableProperty.Create(
                nameof(GoodReleaseThresholdYValue),
                typeof(float),
                typeof(LiveCompressionsChartStyle),
                0F,
                BindingMode.OneWay,
                null,
                OnGoodReleaseThresholdYValueChanged);

        #endregion BindableProperties
    }
}
