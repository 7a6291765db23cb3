using System;
using System.Collections.Generic;
using System.Linq;
using Zalrevel.Helpers;
using Zalrevel.Life.Charts.Abstractions;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;
using BindableObject = Xamarin.Forms.BindableObject;

namespace Zalrevel.Life.Charts
{
    /// <summary>
    /// Chart counterpart of XamlAxisStyle: the renderers are bound once to the virtual Default*
    /// methods, so subclasses change the drawing by overriding those.
    /// </summary>
    public class XamlChartStyle : BindableObject, IChartStyle
    {
        public XamlChartStyle()
        {
            // A delegate to a virtual method calls the most derived override of this instance,
            // even though it is made in the base constructor.
            ChartRenderer = DefaultChartRenderer;
            ChartAreaRenderer = DefaultChartAreaRenderer;
            ChartPathRenderer = DefaultChartPathRenderer;
            ChartPointRenderer = DefaultChartPointRenderer;
        }

        public Action<IChartDrawingContext> ChartRenderer { get; }
        public Action<IChartDrawingContext, IChartArea> ChartAreaRenderer { get; }
        public Action<IChartDrawingContext, IChartPath> ChartPathRenderer { get; }
        public Action<IChartDrawingContext, IChartPoint> ChartPointRenderer { get; }

        /// <summary>
        /// Labels a style instance, e.g. to tell shared styles apart in logs.
        /// </summary>
        public string Tag { get; set; }

        /// <summary>
        /// Nothing is drawn over the whole chart here; subclasses draw their masks and guides.
        /// </summary>
        protected virtual void DefaultChartRenderer(IChartDrawingContext drawingContext)
        {
        }

        #region Areas

        /// <summary>
        /// Fills the area's time span between its Min and Max values, in the path colour at a
        /// quarter opacity.
        /// </summary>
        protected virtual void DefaultChartAreaRenderer(IChartDrawingContext drawingContext, IChartArea area)
        {
            if (!IsAreasVisible)
            {
                return;
            }

            // WithAlpha replaces any alpha PathLineColor has: 64 of 255 is about 25 %.
            using (var paint = new SKPaint { Style = SKPaintStyle.Fill, Color = PathLineColor.ToSKColor().WithAlpha(64) })
            {
                var rect = new SKRect(
                    drawingContext.MapValueToCapPosition(area.From),
                    drawingContext.MapValueToCapPosition(area.Min),
                    drawingContext.MapValueToCapPosition(area.To),
                    drawingContext.MapValueToCapPosition(area.Max));
                // Standardized swaps edges so left ≤ right and top ≤ bottom; where Max maps above
                // Min the raw rectangle would be inverted.
                drawingContext.Canvas.DrawRect(rect.Standardized, paint);
            }
        }

        public bool IsAreasVisible
        {
            get { return this.GetValue<bool>(IsAreasVisibleProperty); }
            set { this.SetValue(IsAreasVisibleProperty, value); }
        }

        /// <summary>
        /// Areas, points, path, path line and path points all default to visible.
        /// </summary>
        public static readonly BindableProperty IsAreasVisibleProperty = BindableProperty.Create(nameof(IsAreasVisible), typeof(bool), typeof(XamlChartStyle), true);

        #endregion

        #region Points

        protected virtual void DefaultChartPointRenderer(IChartDrawingContext drawingContext, IChartPoint point)
        {
            // Governs standalone chart points only; points on a path follow IsPathPointsVisible.
            if (IsPointsVisible)
            {
                DrawPoint(drawingContext, point);
            }
        }

        /// <summary>
        /// A dot in the path colour, twice the line width across.
        /// </summary>
        private void DrawPoint(IChartDrawingContext drawingContext, IChartPoint point)
        {
            using (var paint = new SKPaint { Style = SKPaintStyle.Fill, IsAntialias = true, Color = PathLineColor.ToSKColor() })
            {
                // The radius is PathLineStrokeWidth, so the default 3 gives a dot 6 units across,
                // centred on the mapped point.
                drawingContext.Canvas.DrawCircle(drawingContext.MapValueToPosition(point.Position), drawingContext.MapValueToPosition(point.Value), PathLineStrokeWidth, paint);
            }
        }

        public bool IsPointsVisible
        {
            get { return this.GetValue<bool>(IsPointsVisibleProperty); }
            set { this.SetValue(IsPointsVisibleProperty, value); }
        }

        public static readonly BindableProperty IsPointsVisibleProperty = BindableProperty.Create(nameof(IsPointsVisible), typeof(bool), typeof(XamlChartStyle), true);

        #endregion

        #region Paths

        protected virtual void DefaultChartPathRenderer(IChartDrawingContext drawingContext, IChartPath path)
        {
            // IsPathVisible hides line and points together; IsPathLineVisible and
            // IsPathPointsVisible switch them one at a time.
            if (!IsPathVisible)
            {
                return;
            }

            // The line is drawn before the points so the dots sit on top of it.
            DrawPathLine(path.VisiblePoints, drawingContext);

            if (IsPathPointsVisible)
            {
                foreach (var point in path.VisiblePoints)
                {
                    DrawPoint(drawingContext, point);
                }
            }
        }

        /// <summary>
        /// Joins the points in the order given, with the PathLine* settings; fewer than two
        /// points draw nothing.
        /// </summary>
        public void DrawPathLine(IReadOnlyCollection<IChartPoint> pathPoints, IChartDrawingContext chartDrawingContext)
        {
            // Also keeps First() below from throwing on an empty collection; a single point would
            // give only a bare MoveTo.
            if (!IsPathLineVisible || pathPoints.Count < 2)
            {
                return;
            }

            // PathEffect is null by default, which draws a plain stroke.
            using (var paint = new SKPaint
            {
                Style = SKPaintStyle.Stroke,
                Color = PathLineColor.ToSKColor(),
                StrokeWidth = PathLineStrokeWidth,
                StrokeCap = PathLineStrokeCap,
                PathEffect = PathLineEffect,
                IsAntialias = true
            })
            using (var path = new SKPath())
            {
                // First rather than an index, since the collection only guarantees enumeration
                // order.
                var first = pathPoints.First();
                path.MoveTo(chartDrawingContext.MapValueToPosition(first.Position), chartDrawingContext.MapValueToPosition(first.Value));

                // Each step starts from the previous end point, which is what path.LastPoint
                // returns below.
                foreach (var point in pathPoints.Skip(1))
                {
                    var x = chartDrawingContext.MapValueToPosition(point.Position);
                    var y = chartDrawingContext.MapValueToPosition(point.Value);
                    // Line, the default, and any other shape draw straight segments.
                    switch (PathLineShape)
                    {
                        case ChartPathLineShape.Cubic:
                        case ChartPathLineShape.EaseInOut:
                        case ChartPathLineShape.Spline:
                            // Both control points lie at the height of their own end point, pulled
                            // in along x by half the easing share of the step.
                            var last = path.LastPoint;
                            // Example: a step from x 100 to 140 with easing 1 gives 20, so both
                            // control points sit at x 120; with 0 they sit on the end points and
                            // the segment is straight.
                            var easing = PathLineEasingPercentage * (x - last.X) / 2;
                            path.CubicTo(last.X + easing, last.Y, x - easing, y, x, y);
                            break;
                        default:
                            path.LineTo(x, y);
                            break;
                    }
                }

                chartDrawingContext.Canvas.DrawPath(path, paint);
            }
        }

        public bool IsPathVisible
        {
            get { return this.GetValue<bool>(IsPathVisibleProperty); }
            set { this.SetValue(IsPathVisibleProperty, value); }
        }

        public static readonly BindableProperty IsPathVisibleProperty = BindableProperty.Create(nameof(IsPathVisible), typeof(bool), typeof(XamlChartStyle), true);

        public bool IsPathPointsVisible
        {
            get { return this.GetValue<bool>(IsPathPointsVisibleProperty); }
            set { this.SetValue(IsPathPointsVisibleProperty, value); }
        }

        public static readonly BindableProperty IsPathPointsVisibleProperty = BindableProperty.Create(nameof(IsPathPointsVisible), typeof(bool), typeof(XamlChartStyle), true);

        public bool IsPathLineVisible
        {
            get { return this.GetValue<bool>(IsPathLineVisibleProperty); }
            set { this.SetValue(IsPathLineVisibleProperty, value); }
        }

        public static readonly BindableProperty IsPathLineVisibleProperty = BindableProperty.Create(nameof(IsPathLineVisible), typeof(bool), typeof(XamlChartStyle), true);

        public ChartPathLineShape PathLineShape
        {
            get { return this.GetValue<ChartPathLineShape>(PathLineShapeProperty); }
            set { this.SetValue(PathLineShapeProperty, value); }
        }

        /// <summary>
        /// Line by default, so curves have to be asked for.
        /// </summary>
        public static readonly BindableProperty PathLineShapeProperty = BindableProperty.Create(nameof(PathLineShape), typeof(ChartPathLineShape), typeof(XamlChartStyle), ChartPathLineShape.Line);

        public float PathLineStrokeWidth
        {
            get { return this.GetValue<float>(PathLineStrokeWidthProperty); }
            set { this.SetValue(PathLineStrokeWidthProperty, value); }
        }

        /// <summary>
        /// Used as the line width and as the dot radius alike.
        /// </summary>
        public static readonly BindableProperty PathLineStrokeWidthProperty = BindableProperty.Create(nameof(PathLineStrokeWidth), typeof(float), typeof(XamlChartStyle), 3f);

        public SKStrokeCap PathLineStrokeCap
        {
            get { return this.GetValue<SKStrokeCap>(PathLineStrokeCapProperty); }
            set { this.SetValue(PathLineStrokeCapProperty, value); }
        }

        public static readonly BindableProperty PathLineStrokeCapProperty = BindableProperty.Create(nameof(PathLineStrokeCap), typeof(SKStrokeCap), typeof(XamlChartStyle), SKStrokeCap.Round);

        public SKPathEffect PathLineEffect
        {
            get { return this.GetValue<SKPathEffect>(PathLineEffectProperty); }
            set { this.SetValue(PathLineEffectProperty, value); }
        }

        public static readonly BindableProperty PathLineEffectProperty = BindableProperty.Create(nameof(PathLineEffect), typeof(SKPathEffect), typeof(XamlChartStyle), null);

        /// <summary>
        /// Share of each step, 0..1, over which a curved line eases into and out of its points.
        /// </summary>
        public float PathLineEasingPercentage
        {
            get { return this.GetValue<float>(PathLineEasingPercentageProperty); }
            set { this.SetValue(PathLineEasingPercentageProperty, value); }
        }

        /// <summary>
        /// The default 1 eases across the whole step, so both control points share the step's
        /// middle x.
        /// </summary>
        public static readonly BindableProperty PathLineEasingPercentageProperty = BindableProperty.Create(nameof(PathLineEasingPercentage), typeof(float), typeof(XamlChartStyle), 1f);

        public Color PathLineColor
        {
            get { return this.GetValue<Color>(PathLineColorProperty); }
            set { this.SetValue(PathLineColorProperty, value); }
        }

        public static readonly BindableProperty PathLineColorProperty = BindableProperty.Create(nameof(PathLineColor), typeof(Color), typeof(XamlChartStyle), Color.FromRgb(81, 157, 189));

        #endregion
    }
}
