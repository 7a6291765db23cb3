/*
 * Renders a rate line against a horizontal band bounded by two mask percentages. Parts of the line
 * inside the band are drawn solid green, and parts outside it are drawn dashed orange.
 * DefaultChartPathRenderer draws the same visible points twice, each time under a different clip.
 * It passes the pen to DrawPathLine through the inherited PathLineColor and PathLineEffect
 * properties, so these must be set before each call. After the base chart is rendered, DrawMask
 * adds grey lines at the band edges and green vertical lines at both sides.
 */
using System.Collections.Generic;
using System.Linq;
using Zalrevel.Helpers.Logging.TimeTracking;
using Zalrevel.Life.Charts;
using Zalrevel.Life.Charts.Abstractions;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using SkillReporter.Core.Infrastructure.Helpers;
using SkillReporter.Core.Models.Charts;
using SkillReporter.Forms.Controls;
using Xamarin.Forms;
using static SkillReporter.Core.Infrastructure.Helpers.MathHelper;
using static SkillReporter.Core.Infrastructure.Helpers.StyleHelper;

namespace SkillReporter.Forms.Styles.Charts
{
    public class RateChartStyle : XamlChartStyle, IMaskChartStyle
    {
        #region Fields

        /// <summary>
        /// Upper and lower mask edges are bindable floats with a default of 0 and two-way binding.
        /// Both renderers read them on every draw.
        /// </summary>
        public static readonly BindableProperty UpperMaskYValueProperty = BindableProperty.Create(nameof(UpperMaskYValue), typeof(float), typeof(RateChartStyle),
                                                                                                  0.0f, BindingMode.TwoWay, propertyChanged: OnUpperMaskYValueChanged);

        public static readonly BindableProperty LowerMaskYValueProperty = BindableProperty.Create(nameof(LowerMaskYValue), typeof(float), typeof(RateChartStyle),
                                                                                                  0.0f, BindingMode.TwoWay, propertyChanged: OnLowerMaskYValueChanged);

        #endregion

        #region Constants

        /// <summary>
        /// Dash pattern of 10 units on and 10 off, used for the line outside the band.
        /// DashesInterval is passed as the phase argument of the dash effect.
        /// </summary>
        private static readonly float[] DashesSet = { 10f, 10f };
        private const float LineWidth = 2f;
        private const float MaskLineWidth = 1f;
        private const float MaskSideLineWidth = 4f;
        private const float DashesInterval = 40;

        #endregion

        #region Properties

        public float UpperMaskYValue
        {
            get => (float)GetValue(UpperMaskYValueProperty);
            set => SetValue(UpperMaskYValueProperty, value);
        }

        public float LowerMaskYValue
        {
            get => (float)GetValue(LowerMaskYValueProperty);
            set => SetValue(LowerMaskYValueProperty, value);
        }

        #endregion

        #region Constructors

        public RateChartStyle()
        {
            Initialize();
        }

        #endregion

        #region Methods

        protected override void DefaultChartRenderer(IChartDrawingContext drawingContext)
        {
            // The base renderer runs first so that the mask lines are drawn on top of what it
            // produces.
            base.DefaultChartRenderer(drawingContext);
            DrawMask(drawingContext);
        }

        protected override void DefaultChartPathRenderer(IChartDrawingContext drawingContext, IChartPath path)
        {
            var height = drawingContext.DrawingRect.Height;

            // Mask values are converted exactly as in DrawMask, so the clip band lines up with the
            // drawn mask lines.
            var upMask = GetAbsoluteValueFromPercentage(0, height, 100 - UpperMaskYValue);
            var downMask = GetAbsoluteValueFromPercentage(0, height, 100 - LowerMaskYValue);

            // Paths of any other type draw nothing here.
            if (path is RatePathModel chartPath)
            {
                // The band rectangle spans the full width between the two mask positions and
                // serves as the clip for both passes.
                var rect = new SKRect(0, upMask, drawingContext.DrawingRect.Width, downMask);

                // Draw good zone - inside mask
                chartPath.SetVisibleContextAsyncSafe(drawingContext);
                // The visible context is set on the path before VisiblePointsAsyncSafe is read,
                // and each pass takes its own list snapshot of those points.
                drawingContext.Canvas.Save();
                // The effect is reset because these properties persist between draws. Otherwise
                // the dash set in the second pass would carry into the next draw's solid pass.
                PathLineEffect = null;

                drawingContext.Canvas.ClipRect(rect, SKClipOperation.Intersect, true);
                PathLineColor = GetColor(StyleHelper.Color.Green);
                DrawPathLine(chartPath.VisiblePointsAsyncSafe.ToList(), drawingContext);

                drawingContext.Canvas.Restore();

                // Draw bad zone - outside mask
                drawingContext.Canvas.Save();

                // Difference keeps everything outside the band, so together the two passes cover
                // the line once without overlap.
                drawingContext.Canvas.ClipRect(rect, SKClipOperation.Difference, true);
                PathLineEffect = SKPathEffect.CreateDash(DashesSet, DashesInterval);
                PathLineColor = GetColor(StyleHelper.Color.Orange);
                DrawPathLine(chartPath.VisiblePointsAsyncSafe.ToList(), drawingContext);

                drawingContext.Canvas.Restore();
            }
        }

        private static void OnLowerMaskYValueChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var styleBase = (RateChartStyle)bindable;
            styleBase.LowerMaskYValue = (float)newValue;
        }

        private static void OnUpperMaskYValueChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var styleBase = (RateChartStyle)bindable;
            styleBase.UpperMaskYValue = (float)newValue;
        }

        /// <summary>
        /// Draws the points as one path with the current PathLineColor and PathLineEffect. Nothing
        /// is drawn when the line is hidden or there are fewer than two points.
        /// </summary>
        private void DrawPathLine(IList<IChartPoint> pathPoints, IChartDrawingContext chartDrawingContext, bool isCompression = false)
        {
            if (!IsPathLineVisible)
            {
                return;
            }

            if (pathPoints.Count() < 2)
            {
                return;
            }

            using var timeTracker = this.TimeTracker();
            using var pathPaint = new SKPaint
            {
                Style = SKPaintStyle.Stroke,
                Color = PathLineColor.ToSKColor(),
                StrokeWidth = LineWidth,
                StrokeCap = PathLineStrokeCap,
                IsAntialias = true,
                PathEffect = PathLineEffect
            };
            
            using var path = new SKPath();

            // The path starts at the first point, whose value is not clamped.
            path.MoveTo(chartDrawingContext.MapValueToPosition(pathPoints.First().Position),
                        chartDrawingContext.MapValueToPosition(pathPoints.First().Value));

            for (var i = 1; i < pathPoints.Count; i++)
            {
                var point = pathPoints[i];
                var x = chartDrawingContext.MapValueToPosition(point.Position);
                // Each later value above MaxValue is clamped to MaxValue before mapping, so peaks
                // stay inside the chart.
                var y = chartDrawingContext.MapValueToPosition(point.Value > chartDrawingContext.MaxValue
                                                                   ? chartDrawingContext.MaxValue
                                                                   : point.Value);
                switch (PathLineShape)
                {
                case ChartPathLineShape.Polyline:
                    path.LineTo(x, y);
                    break;

                // Bezier control points are pulled horizontally toward each other by
                // PathLineEasingPercentage times half the gap, and each keeps its end's y, so
                // segments leave and arrive flat. Example: from (0, 10) to (100, 50) with easing
                // 0.5 gives controls at (25, 10) and (75, 50).
                case ChartPathLineShape.Spline:
                    var lastX = path.LastPoint.X;
                    var lastY = path.LastPoint.Y;
                    var deltaX = x - lastX;
                    var funcX1 = lastX + (PathLineEasingPercentage * deltaX / 2);
                    var funcY1 = lastY;
                    var funcX2 = x - (PathLineEasingPercentage * deltaX / 2);
                    var funcY2 = y;
                    path.CubicTo(funcX1, funcY1, funcX2, funcY2, x, y);
                    break;

                default:
                    path.LineTo(x, y);
                    break;
                }
            }

            // Spline paths are drawn as built. For polyline and other shapes, the collected points
            // are handed to ChartHelper.CreateSpline, and its result is drawn instead of the
            // straight path.
            if (PathLineShape == ChartPathLineShape.Spline)
            {
                chartDrawingContext.Canvas.DrawPath(path, pathPaint);

                return;
            }

            var spline = ChartHelper.CreateSpline(null, path.Points);
            chartDrawingContext.Canvas.DrawPath(spline, pathPaint);
        }

        private void Initialize()
        {
            // Only the path line is shown; points, areas and path points are off.
            IsPointsVisible = false;
            IsAreasVisible = false;
            IsPathVisible = true;
            IsPathPointsVisible = false;
            IsPathLineVisible = true;
        }

        private void DrawMask(IChartDrawingContext drawingContext)
        {
            var height = drawingContext.DrawingRect.Height;
            var width = drawingContext.DrawingRect.Width;

            // Grey lines mark both band edges across the full width.
            var downMask = GetAbsoluteValueFromPercentage(0, height, 100 - LowerMaskYValue);
            var upMask = GetAbsoluteValueFromPercentage(0, height, 100 - UpperMaskYValue);

            using (var maskLinePaint = new SKPaint())
            {
                maskLinePaint.Style = SKPaintStyle.Stroke;
                maskLinePaint.Color = GetColor(StyleHelper.Color.DustyGray).ToSKColor();
                maskLinePaint.StrokeWidth = MaskLineWidth;
                drawingContext.Canvas.DrawLine(new SKPoint(0, downMask), new SKPoint(width, downMask), maskLinePaint);
                drawingContext.Canvas.DrawLine(new SKPoint(0, upMask), new SKPoint(width, upMask), maskLinePaint);
            }

            // Green vertical lines join the two edges at x = 0 and x = width, closing the band at
            // its sides.
            using var sideLimitsPaint = new SKPaint();
            sideLimitsPaint.Style = SKPaintStyle.Stroke;
            sideLimitsPaint.Color = GetColor(StyleHelper.Color.Green).ToSKColor();
            sideLimitsPaint.StrokeWidth = MaskSideLineWidth;
            drawingContext.Canvas.DrawLine(new SKPoint(0, downMask), new SKPoint(0, upMask), sideLimitsPaint);
            drawingContext.Canvas.DrawLine(new SKPoint(width, downMask), new SKPoint(width, upMask), sideLimitsPaint);
        }

        #endregion
    }
}
