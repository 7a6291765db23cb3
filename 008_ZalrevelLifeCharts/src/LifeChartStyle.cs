/*
 * Draws a life chart on a SkiaSharp canvas: rounded bars for bar points, a solid or dashed line
 * for each path, and, when IsContainsMask is set, a mask band outlined by two horizontal threshold
 * lines. The constructor wires the renderer delegates, builds every paint once, and creates one
 * shared SKPath that DrawPathLine resets and refills for each path. In mask mode, values reach
 * their vertical position through the piecewise mapping in GetTrendSafeRelativeValueForPoint
 * rather than through the context's MapValueToPosition. Every vertical coordinate is passed
 * through GetInvertedSafe with IsChartInverted and the drawing height. Dispose releases the shared
 * path and some of the paints.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zalrevel.Life.Charts.Abstractions;
using Zalrevel.Helpers;
using Zalrevel.Life.Charts.Helpers;
using SkiaSharp;
using Xamarin.Forms;
using SkiaSharp.Views.Forms;
using Point = Xamarin.Forms.Point;

namespace Zalrevel.Life.Charts
{
    /// <summary>
    /// Chart style whose bindable properties control masking, inversion, splines and bar sizes,
    /// while colours, stripe sizes and paints are fixed once in the constructor.
    /// </summary>
    public class LifeChartStyle : XamlChartStyle, ILifeChartStyle, IDisposable, IChartWithMask
    {
        public static readonly BindableProperty IsChartInvertedProperty = BindableProperty.Create(nameof(IsChartInverted), typeof(bool), typeof(LifeChartStyle), false);
        public static readonly BindableProperty IsContainsMaskProperty = BindableProperty.Create(nameof(IsContainsMask),  typeof(bool), typeof(LifeChartStyle), false);
        /// <summary>
        /// LowerMaskValue and UpperMaskValue are thresholds in data units.
        /// GetTrendSafeRelativeValueForPoint pins them to RelativeLowerMaskPosition and
        /// RelativeUpperMaskPosition, which are fractions multiplied by the drawing height.
        /// </summary>
        public static readonly BindableProperty LowerMaskValueProperty = BindableProperty.Create(nameof(LowerMaskValue),  typeof(float), typeof(LifeChartStyle), 0f);
        public static readonly BindableProperty UpperMaskValueProperty = BindableProperty.Create(nameof(UpperMaskValue), typeof(float), typeof(LifeChartStyle), 0f);
        public static readonly BindableProperty RelativeLowerMaskPositionProperty = BindableProperty.Create(nameof(RelativeLowerMaskPosition), typeof(float), typeof(LifeChartStyle), 0f);
        public static readonly BindableProperty RelativeUpperMaskPositionProperty = BindableProperty.Create(nameof(RelativeUpperMaskPosition), typeof(float), typeof(LifeChartStyle), 0f);
        public static readonly BindableProperty IsSplineEnabledProperty = BindableProperty.Create(nameof(IsSplineEnabled), typeof(bool), typeof(LifeChartStyle), false);
        /// <summary>
        /// GetBarWidth uses BarMaxWidth while IsFullVisible is false and BarMinWidth while it is
        /// true.
        /// </summary>
        public static readonly BindableProperty BarMaxWidthProperty = BindableProperty.Create(nameof(BarMaxWidth), typeof(float), typeof(LifeChartStyle), 25f);
        public static readonly BindableProperty BarMinWidthProperty = BindableProperty.Create(nameof(BarMinWidth), typeof(float), typeof(LifeChartStyle), 2f);
        public static readonly BindableProperty BottomLineWidthProperty = BindableProperty.Create(nameof(BottomLineWidth), typeof(float), typeof(LifeChartStyle), 5f);
        public static readonly BindableProperty BarCornerRadiusProperty = BindableProperty.Create(nameof(BarCornerRadius), typeof(float), typeof(LifeChartStyle), 5f);
        public static readonly BindableProperty IsFullVisibleProperty = BindableProperty.Create(nameof(IsFullVisible), typeof(bool), typeof(LifeChartStyle));
        
        /// <summary>
        /// Dash effect given to PathPaint for paths whose IsGood is false.
        /// </summary>
        protected readonly SKPathEffect _dashedEffect;
        /// <summary>
        /// One path object reused by every DrawPathLine call. It is created in Initialize and reset
        /// before each use, so it never holds more than one path at a time.
        /// </summary>
        private SKPath _path;
                        

        public bool IsChartInverted
        {
            get => this.GetValue<bool>(IsChartInvertedProperty);
            set => SetValue(IsChartInvertedProperty, value);
        }
        
        public bool IsContainsMask
        {
            get => this.GetValue<bool>(IsContainsMaskProperty);
            set => SetValue(IsContainsMaskProperty, value);
        }
        public float LowerMaskValue
        {
            get => this.GetValue<float>(LowerMaskValueProperty);
            set => SetValue(LowerMaskValueProperty, value);
        }
        public float UpperMaskValue
        {
            get => this.GetValue<float>(UpperMaskValueProperty);
            set => SetValue(UpperMaskValueProperty, value);

        }
        public float RelativeLowerMaskPosition
        {
            get => this.GetValue<float>(RelativeLowerMaskPositionProperty);
            set => SetValue(RelativeLowerMaskPositionProperty, value);
        }
        public float RelativeUpperMaskPosition
        {
            get => this.GetValue<float>(RelativeUpperMaskPositionProperty);
            set => SetValue(RelativeUpperMaskPositionProperty, value);
        }     

        public bool IsSplineEnabled
        {
            get => this.GetValue<bool>(IsSplineEnabledProperty);
            set => SetValue(IsSplineEnabledProperty, value);
        }

        public float BarMaxWidth
        {
            get => this.GetValue<float>(BarMaxWidthProperty);
            set => SetValue(BarMaxWidthProperty, value);
        }
        
        public float BarMinWidth
        {
            get => this.GetValue<float>(BarMinWidthProperty);
            set => SetValue(BarMinWidthProperty, value);
        }
        
        public float BottomLineWidth
        {
            get => this.GetValue<float>(BottomLineWidthProperty);
            set => SetValue(BottomLineWidthProperty, value);
        }
        public float BarCornerRadius
        {
            get => this.GetValue<float>(BarCornerRadiusProperty);
            set => SetValue(BarCornerRadiusProperty, value);
        }
        
       
        public bool IsFullVisible
        {
            get => (bool)GetValue(IsFullVisibleProperty);
            set => SetValue(IsFullVisibleProperty, value);
        }

        /// <summary>
        /// Get-only values assigned only in the constructor. InitializePaints copies them into
        /// BorderPaint and LinePaint, and StripesInterval sets the spacing of the stripes in
        /// DrawBar.
        /// </summary>
        public float BorderWidth { get; }
        public float StripeWidth { get; }
        public float StripesInterval { get; }
        
        /// <summary>
        /// These paints are configured once by InitializePaints. PathPaint is changed again for
        /// every path in DefaultChartPathRenderer, so it keeps the colour and effect of the last
        /// path drawn.
        /// </summary>
        public SKPaint BottomLinePaint { get; }
        public SKPaint MaskLinePaint { get; }
        public SKPaint MaskSideLinePaint { get; }
        public SKPaint PathPaint { get; }
        public SKPaint BadBackgroundPaint { get; }
        public SKPaint BorderPaint { get; }
        public SKPaint LinePaint { get; }
        public SKPaint GoodRectPaint { get; }
        public Xamarin.Forms.Color BottomLineColor { get; }
        public Xamarin.Forms.Color MaskLineColor { get; }
        public Xamarin.Forms.Color MaskSideLineColor { get; }
        public Xamarin.Forms.Color GoodEventColor { get; }
        public Xamarin.Forms.Color BadEventColor { get; }
       
        public Action<IChartDrawingContext, ILifeChartArea> ChartAreaRenderer { get; }
        public Action<IChartDrawingContext, ILifeChartPoint> ChartPointRenderer { get; }
        public Action<IChartDrawingContext, ILifeChartPath> ChartPathRenderer { get; }
        public Action<IChartDrawingContext> ChartRenderer { get; }


        /// <summary>
        /// Order matters here: colours, widths, the dash effect and the paint objects must exist
        /// before InitializePaints reads and writes them, and Initialize must run before any
        /// DrawPathLine call because it creates _path.
        /// </summary>
        public LifeChartStyle()
        {
            ChartRenderer = DefaultLifeChartRenderer;
            ChartPathRenderer = DefaultChartPathRenderer;
            ChartPointRenderer = DefaultChartPointRenderer;

            BottomLineColor = Xamarin.Forms.Color.FromHex("#767676");
            MaskLineColor = Xamarin.Forms.Color.FromHex("#949494");
            MaskSideLineColor = Xamarin.Forms.Color.FromHex("#37A851");
            GoodEventColor = Xamarin.Forms.Color.FromHex("#37A851");
            BadEventColor = Xamarin.Forms.Color.FromHex("#E97116");
            BorderWidth = 4;
            StripeWidth = 5;
            StripesInterval = 15;
            // Dash intervals come from DefaultLifeDesignValues.DashesSetForPath, with a phase of
            // 20.
            _dashedEffect = SKPathEffect.CreateDash(DefaultLifeDesignValues.DashesSetForPath, 20);

            BottomLinePaint = new SKPaint();
            MaskLinePaint = new SKPaint();
            MaskSideLinePaint = new SKPaint();
            PathPaint = new SKPaint();
            BorderPaint = new SKPaint();
            BadBackgroundPaint = new SKPaint();
            LinePaint = new SKPaint();
            GoodRectPaint = new SKPaint();

            InitializePaints();
            Initialize();
        }

        /// <summary>
        /// The base chart is drawn first, so in mask mode the mask lines are painted on top of it.
        /// </summary>
        public virtual void DefaultLifeChartRenderer(IChartDrawingContext drawingContext)
        {
            base.DefaultChartRenderer(drawingContext);
            if (IsContainsMask)
            {
                DrawMask(drawingContext);
            }
        }

        /// <summary>
        /// Returns without drawing if the context, the path or its visible points are null. Good
        /// paths get a solid green stroke and bad paths a dashed orange one, both written into the
        /// shared PathPaint before drawing.
        /// </summary>
        protected virtual void DefaultChartPathRenderer(IChartDrawingContext drawingContext, ILifeChartPath path)
        {
            if (path == null || path.VisiblePoints == null || drawingContext == null)
            {
                return;
            }

            if (path.IsGood)
            {
                PathPaint.PathEffect = null;
                PathPaint.Color = GoodEventColor.ToSKColor();
            }
            else
            {
                PathPaint.PathEffect = _dashedEffect;
                PathPaint.Color = BadEventColor.ToSKColor();
            }
            // A path with more than 100 visible points is reduced to its first and last points.
            // For example, 150 points become one segment between point 0 and point 149.
            if (path.VisiblePoints.Count > 100)
            {
                var firstElement = path.VisiblePoints.FirstOrDefault();
                var lastElement = path.VisiblePoints.LastOrDefault();
                List<ILifeChartPoint> simplifiedPoints = new List<ILifeChartPoint> { firstElement, lastElement };
                
                DrawPathLine(simplifiedPoints, drawingContext);
            }
            else
            {
                DrawPathLine(path.VisiblePoints, drawingContext);
            }
        }

        /// <summary>
        /// Bar points are drawn by DrawBar, and every other kind of point is left to the base
        /// renderer.
        /// </summary>
        public virtual void DefaultChartPointRenderer(IChartDrawingContext drawingContext, ILifeChartPoint point)
        {
            if (point is ILifeBarPoint bar)
            {
                DrawBar(drawingContext, bar);
            }
            else
            {
                base.DefaultChartPointRenderer(drawingContext, point);
            }
        }
        
        /// <summary>
        /// Converts both relative mask positions to pixel heights over the drawing height, with
        /// inversion applied. It then draws the bottom line at height 0, two horizontal mask lines
        /// across the full width, and two vertical side lines at x = 0 and x = width that join them
        /// into a closed outline.
        /// </summary>
        public virtual void DrawMask(IChartDrawingContext drawingContext)
        {
            var maximumCanvasHeight = drawingContext.DrawingRect.Height;
            var maximumCanvasWidth = drawingContext.DrawingRect.Width;
            
            var lowerMaskHeight = (float)Zalrevel.Helpers.FloatExtensions.GetInvertedSafe(Zalrevel.Helpers.MathHelper.GetAbsoluteValueFromRelative(0d, maximumCanvasHeight, RelativeLowerMaskPosition),IsChartInverted,maximumCanvasHeight);
            var upperMaskHeight = (float)Zalrevel.Helpers.FloatExtensions.GetInvertedSafe(Zalrevel.Helpers.MathHelper.GetAbsoluteValueFromRelative(0d, maximumCanvasHeight, RelativeUpperMaskPosition),IsChartInverted,maximumCanvasHeight);

            // The bottom line's y is 0 passed through the same inversion as the mask heights, so
            // it stays on the same edge as the mask.
            drawingContext.Canvas.DrawLine(new SKPoint(0, Zalrevel.Helpers.FloatExtensions.GetInvertedSafe(0,IsChartInverted,maximumCanvasHeight)), new SKPoint(drawingContext.DrawingRect.Width, Zalrevel.Helpers.FloatExtensions.GetInvertedSafe(0,IsChartInverted,maximumCanvasHeight)), BottomLinePaint);

            drawingContext.Canvas.DrawLine(new SKPoint(0, lowerMaskHeight), new SKPoint(maximumCanvasWidth, lowerMaskHeight), MaskLinePaint);
            drawingContext.Canvas.DrawLine(new SKPoint(0, upperMaskHeight), new SKPoint(maximumCanvasWidth, upperMaskHeight), MaskLinePaint);
            drawingContext.Canvas.DrawLine(new SKPoint(0, lowerMaskHeight), new SKPoint(0, upperMaskHeight), MaskSideLinePaint);
            drawingContext.Canvas.DrawLine(new SKPoint(maximumCanvasWidth, lowerMaskHeight), new SKPoint(maximumCanvasWidth, upperMaskHeight), MaskSideLinePaint);
        }

        /// <summary>
        /// Builds the shared path from the points in their given order, then strokes it with the
        /// current PathPaint, either directly or through a spline.
        /// </summary>
        public void DrawPathLine(IReadOnlyCollection<ILifeChartPoint> pathPoints, IChartDrawingContext chartDrawingContext)
        {
            if (!IsPathLineVisible)
            {
                return;
            }
            

            // Fewer than two points cannot form a segment, so nothing is drawn.
            if (pathPoints.Count() < 2)
            {
                return;
            }

            // Clears the previous path's segments so they are not drawn again with this one.
            _path.Reset();
            var xFirst = chartDrawingContext.MapValueToPosition(pathPoints.First().Position);
            
            float yFirst;
            // In mask mode the relative value from GetTrendSafeRelativeValueForPoint is scaled by
            // the drawing height. Otherwise the context maps the value itself. The same choice is
            // repeated for every later point.
            if (IsContainsMask)
            {
                var relative = GetTrendSafeRelativeValueForPoint((float)pathPoints.First().Value, chartDrawingContext);
                yFirst = (relative * chartDrawingContext.DrawingRect.Height).GetInvertedSafe(IsChartInverted, chartDrawingContext.DrawingRect.Height);
            }
            else
            {
                yFirst = chartDrawingContext.MapValueToPosition(pathPoints.First().Value).GetInvertedSafe(IsChartInverted, chartDrawingContext.DrawingRect.Height);
            }
            _path.MoveTo(xFirst, yFirst);

            for (var i = 1; i < pathPoints.Count; i++)
            {
                var point = pathPoints.ElementAt(i);
                var x = chartDrawingContext.MapValueToPosition(point.Position);
                float y;
                if (IsContainsMask)
                {
                    var relative = GetTrendSafeRelativeValueForPoint((float)point.Value, chartDrawingContext);
                    y = (relative * chartDrawingContext.DrawingRect.Height).GetInvertedSafe(IsChartInverted, chartDrawingContext.DrawingRect.Height);
                }
                else
                {
                    y = chartDrawingContext.MapValueToPosition(point.Value).GetInvertedSafe(IsChartInverted, chartDrawingContext.DrawingRect.Height);
                }

                switch (PathLineShape)
                {
                    case ChartPathLineShape.Linear:
                        {
                            _path.LineTo(x, y);
                            break;
                        }
                    // The control points sit PathLineEasingPercentage times half the horizontal
                    // gap inside each end and keep the y of their own end, so the curve leaves and
                    // arrives level. For example, with xLast 0, x 100 and a percentage of 0.5, x1
                    // is 25 and x2 is 75.
                    case ChartPathLineShape.EaseInOut:
                        {
                            var xLast = _path.LastPoint.X;
                            var yLast = _path.LastPoint.Y;
                            
                            var deltaX = x - xLast;
                            var x1 = xLast + PathLineEasingPercentage * deltaX / 2;
                            var y1 = yLast;
                            var x2 = x - PathLineEasingPercentage * deltaX / 2;
                            var y2 = y;
                            _path.CubicTo(x1, y1, x2, y2, x, y);
                            break;
                        }
                    // Any other shape value falls back to straight segments.
                    default:
                        {
                            _path.LineTo(x, y);
                            break;
                        }
                }
            }

            // In spline mode a new spline is built from the shared path's points, drawn instead of
            // _path, and disposed straight after.
            if (IsSplineEnabled)
            {
                using (var spline = ChartHelper.CreateSpline(points:_path.Points))
                {
                    chartDrawingContext.Canvas.DrawPath(spline, PathPaint);
                }
            }
            else
            {
                chartDrawingContext.Canvas.DrawPath(_path, PathPaint);
            }
        }

        /// <summary>
        /// Centres the bar on MapValueToCapPosition of the point's position. For example, a centre
        /// of 50 and a width of 25 give edges at 37.5 and 62.5.
        /// </summary>
        private void DrawBar(IChartDrawingContext drawingContext, ILifeBarPoint point)
        {
            var barWidth = GetBarWidth();

            const int zero = 0;
            var canvasHeight = drawingContext.DrawingRect.Height;

            var barLeft = drawingContext.MapValueToCapPosition(point.Position) - barWidth / 2;
            var barRight = drawingContext.MapValueToCapPosition(point.Position) + barWidth / 2;

            // The bar runs from the baseline (y of 0, inversion applied) to the y of the point's
            // value, found through the mask mapping in mask mode.
            var top = zero.GetInvertedSafe(IsChartInverted,canvasHeight);
            float bottom;

            if (!IsContainsMask)
            {
                bottom = drawingContext.MapValueToPosition(point.Value).GetInvertedSafe(IsChartInverted,canvasHeight);
            }
            else
            {
                var maskValue = GetTrendSafeRelativeValueForPoint((float)point.Value, drawingContext);
                bottom = (maskValue * canvasHeight).GetInvertedSafe(IsChartInverted, canvasHeight);
            }
            
            // When the chart is not inverted the two ends are swapped. This sets which of them the
            // SKRect below receives as its top edge and which as its bottom edge.
            if (!IsChartInverted)
            {
                (top, bottom) = (bottom, top);
            }
           
            var rect = new SKRect(barLeft, bottom, barRight, top);
            var barShape = new SKRoundRect(rect, BarCornerRadius);
            using(var specialPaint = new SKPaint())
            {
                // Good bars are a plain filled rounded rectangle. Bad bars get a white fill, an
                // orange border and diagonal orange stripes.
                if (point.IsGood)
                {
                    drawingContext.Canvas.DrawRoundRect(barShape, GoodRectPaint);
                }
                else
                {
                    // Clipping to the rounded shape keeps the stripes inside the bar. Restore
                    // removes the clip so later drawing is not cut by it.
                    drawingContext.Canvas.Save();
                    drawingContext.Canvas.ClipRoundRect(barShape, SKClipOperation.Intersect, true);
                    drawingContext.Canvas.DrawRoundRect(barShape, BadBackgroundPaint);
                    drawingContext.Canvas.DrawRoundRect(barShape, BorderPaint);

                    // downwards lines
                    for (float startX = top - 100; startX < bottom; startX += StripesInterval)
                    {
                        // Each stripe falls by the bar width while crossing it, giving a 45-degree
                        // line. For a 25-wide bar starting at y 0, it runs from (right, 0) to
                        // (left, 25). Starting 100 above top lets the early stripes cover the top
                        // corner before the loop stops at bottom.
                        drawingContext.Canvas.DrawLine(new SKPoint(barRight, startX), new SKPoint(barLeft, startX + barRight - barLeft), LinePaint);
                    }

                    drawingContext.Canvas.Restore();
                }
            } 
        }

        /// <summary>
        /// Reads BottomLineWidth and the base path-line settings only here, at construction, so
        /// later changes to those properties do not reach these paints. The mask line and side line
        /// widths are fixed at 3 and 8.
        /// </summary>
        private void InitializePaints()
        {
            BottomLinePaint.Style = SKPaintStyle.Stroke;
            BottomLinePaint.Color = BottomLineColor.ToSKColor();
            BottomLinePaint.StrokeWidth = BottomLineWidth;
            
            MaskLinePaint.Style = SKPaintStyle.Stroke;
            MaskLinePaint.Color = MaskLineColor.ToSKColor();
            MaskLinePaint.StrokeWidth = 3;
            
            MaskSideLinePaint.Style = SKPaintStyle.Stroke;
            MaskSideLinePaint.Color = MaskSideLineColor.ToSKColor();
            MaskSideLinePaint.StrokeWidth = 8;

            PathPaint.Style = SKPaintStyle.Stroke;
            // PathPaint's colour and effect set here are replaced on every path by
            // DefaultChartPathRenderer.
            PathPaint.Color = PathLineColor.ToSKColor();
            PathPaint.StrokeWidth = PathLineStrokeWidth;
            PathPaint.StrokeCap = PathLineStrokeCap;
            PathPaint.IsAntialias = true;
            PathPaint.PathEffect= PathLineEffect;

            BadBackgroundPaint.Style = SKPaintStyle.Fill;
            BadBackgroundPaint.Color = Xamarin.Forms.Color.White.ToSKColor();

            BorderPaint.Style = SKPaintStyle.Stroke;
            BorderPaint.Color = BadEventColor.ToSKColor();
            BorderPaint.StrokeWidth = BorderWidth;

            LinePaint.Style = SKPaintStyle.Stroke;
            LinePaint.Color = BadEventColor.ToSKColor();
            LinePaint.StrokeWidth = StripeWidth;

            GoodRectPaint.Style = SKPaintStyle.Fill;
            GoodRectPaint.Color = GoodEventColor.ToSKColor();
        }

        /// <summary>
        /// Sets the base style's path defaults for this chart: the path line is visible, the point
        /// markers are hidden, and the line shape is linear with a width of 3.
        /// </summary>
        private void Initialize()
        {
            IsPathVisible = true;
            IsPathPointsVisible = false;
            IsPathLineVisible = true;
            PathLineShape = ChartPathLineShape.Linear;
            PathLineStrokeWidth = 3;
            _path = new SKPath();
        }

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Releases BottomLinePaint, MaskLinePaint, MaskSideLinePaint, PathPaint and _path,
        /// whatever the value of disposing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            BottomLinePaint?.Dispose();
            MaskLinePaint?.Dispose();
            MaskSideLinePaint?.Dispose();
            PathPaint?.Dispose();
            _path?.Dispose();
        }


        /// <summary>
        /// Maps a value piecewise-linearly into 0..1. Values below MinValue give 0, values from
        /// MinValue to LowerMaskValue give 0 to RelativeLowerMaskPosition, and so on up to 1 at
        /// MaxValue or above. For example, with Min 0, Lower 50, Upper 100, Max 200 and relative
        /// positions 0.2 and 0.6, the value 25 gives 0.1, the value 75 gives 0.4 and the value 150
        /// gives 0.8.
        /// </summary>
        public float GetTrendSafeRelativeValueForPoint(float value, IChartDrawingContext drawingContext)
        {
            float maskValue;
            if (value < drawingContext.MinValue)
            {
                maskValue = 0f;
            }
            else if (value >= drawingContext.MinValue && value < LowerMaskValue)
            {
                maskValue = (float)((value - drawingContext.MinValue) * (RelativeLowerMaskPosition / (LowerMaskValue - drawingContext.MinValue )));
            }
            else if (value >= LowerMaskValue && value < UpperMaskValue)
            {
                maskValue = (float)((value - LowerMaskValue) * ((RelativeUpperMaskPosition - RelativeLowerMaskPosition) / (UpperMaskValue - LowerMaskValue)) + RelativeLowerMaskPosition);
            }
            else if (value >= UpperMaskValue && value < drawingContext.MaxValue)
            {
                maskValue = (float)((value - UpperMaskValue) * ((1 - RelativeUpperMaskPosition)/ (drawingContext.MaxValue - UpperMaskValue)) + RelativeUpperMaskPosition);   
            }
            else
            {
                maskValue = 1f;
            }

            return maskValue;
        }
        
        /// <summary>
        /// Returns BarMinWidth when IsFullVisible is true and BarMaxWidth otherwise.
        /// </summary>
        private float GetBarWidth()
        {
            if (!IsFullVisible)
            {
                return BarMaxWidth;
            }
            return BarMinWidth;
        }
    }
}
