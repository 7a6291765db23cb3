/*
 * Draws a horizontal time axis with SkiaSharp: a bar, tick marks at two spacings, time labels,
 * filled areas and round points. Every style value is a Xamarin.Forms bindable property, so it can
 * be set or bound from XAML. The constructor binds three get-only renderer delegates to virtual
 * default methods: one draws the bar and scale, one draws a single area and one draws a single
 * point. Every element takes its vertical position from GetBarYPosition, so BarPosition and
 * BarStrokeWidth shape the whole layout. Each draw method builds and disposes its own SKPaint
 * inside a time-tracking scope.
 */
using System;
using System.Linq;
using Zalrevel.Helpers;
using Zalrevel.Helpers.Logging.TimeTracking;
using Zalrevel.Life.Charts.Abstractions;
using BindableObject = Xamarin.Forms.BindableObject;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;
namespace Zalrevel.Life.Charts
{
    /// <summary>
    /// Implements IAxisStyle on a BindableObject. Each public style property reads and writes its
    /// static BindableProperty, so unset values fall back to the defaults given in
    /// BindableProperty.Create.
    /// </summary>
    public class XamlAxisStyle : BindableObject , IAxisStyle
    {

        /// <summary>
        /// The renderer properties are get-only, so this is the only place they are assigned. Each
        /// delegate is built from a virtual method, so a subclass that overrides
        /// DefaultAxisRenderer, DefaultAxisAreaRenderer or DefaultAxisPointRenderer has its
        /// override called through the delegate.
        /// </summary>
        public XamlAxisStyle()
        {
            AxisRenderer = DefaultAxisRenderer;
            AxisAreaRenderer = DefaultAxisAreaRenderer;
            AxisPointRenderer = DefaultAxisPointRenderer;
        }


        
        /// <summary>
        /// Casts the boxed value that BindableObject.GetValue returns. A stored value of another
        /// type throws InvalidCastException rather than converting; a float property given a double
        /// is one such case.
        /// </summary>
        protected T GetValue<T>(BindableProperty property) => (T)GetValue(property);

        public Action<IAxisDrawingContext> AxisRenderer { get; }
        
        /// <summary>
        /// The bar is drawn before the scale, so ticks and labels paint over it. IsScaleVisible
        /// defaults to false, so by default only the bar appears.
        /// </summary>
        protected virtual void DefaultAxisRenderer(IAxisDrawingContext drawingContext)
        {
            // bar
            if (IsBarVisible)
            {
                DrawBar(drawingContext);
            }

            // scale
            if (IsScaleVisible)
            {
                DrawScale(drawingContext);
            }
        }

        #region Bar

        /// <summary>
        /// Draws one stroke across the full width of DrawingRect, at the height chosen by
        /// GetBarYPosition, using BarColor and BarStrokeWidth.
        /// </summary>
        protected virtual void DrawBar(IAxisDrawingContext drawingContext)
        {
            using (this.TimeTracker())
            {
                using (var paint = new SKPaint
                {
                    Style = SKPaintStyle.Stroke,
                    StrokeWidth = BarStrokeWidth,
                    Color = BarColor.ToSKColor()
                })
                {
                    drawingContext.Canvas.DrawHorizontalLine(drawingContext.DrawingRect.Left, drawingContext.DrawingRect.Right, GetBarYPosition(drawingContext), paint);
                }
            }
        }

        

        /// <summary>
        /// SkiaSharp centres a stroke on its line, so Top and Bottom move inward by half the stroke
        /// width to keep the whole bar inside the rect. With Top = 0 and width 8 the line is at 4
        /// and the stroke covers 0 to 8. With Bottom = 100 it is at 96 and covers 92 to 100. Center
        /// uses MidY without an offset. Any other enum value throws ArgumentOutOfRangeException.
        /// Ticks, labels, areas and points all build on this value.
        /// </summary>
        protected virtual float GetBarYPosition(IAxisDrawingContext drawingContext)
        {
            float position;
            switch (BarPosition)
            {
                case AxisBarPosition.Top:
                    position = drawingContext.DrawingRect.Top + BarStrokeWidth / 2;
                    break;
                case AxisBarPosition.Center:
                    position = drawingContext.DrawingRect.MidY;
                    break;
                case AxisBarPosition.Bottom:
                    position = drawingContext.DrawingRect.Bottom - BarStrokeWidth / 2;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            return position;
        }

        public bool IsBarVisible
        {
            get { return this.GetValue<bool>(IsBarVisibleProperty); }
            set { this.SetValue(IsBarVisibleProperty, value); }
        }

        public static readonly BindableProperty IsBarVisibleProperty = BindableProperty.Create(nameof(IsBarVisible), typeof(bool), typeof(XamlAxisStyle), true);
        public AxisBarPosition BarPosition
        {
            get { return this.GetValue<AxisBarPosition>(BarPositionProperty); }
            set { this.SetValue(BarPositionProperty, value); }
        }

        /// <summary>
        /// Bottom is the default. The scale, area and label geometry each branch on this value, so
        /// a new enum member would need a case in every switch.
        /// </summary>
        public static readonly BindableProperty BarPositionProperty = BindableProperty.Create(nameof(BarPosition), typeof(AxisBarPosition), typeof(XamlAxisStyle), AxisBarPosition.Bottom);
        public Color BarColor
        {
            get { return this.GetValue<Color>(BarColorProperty); }
            set { this.SetValue(BarColorProperty, value); }
        }

        public static readonly BindableProperty BarColorProperty = BindableProperty.Create(nameof(BarColor), typeof(Color), typeof(XamlAxisStyle), Color.FromRgb(81, 157, 189));

        public float BarStrokeWidth
        {
            get { return this.GetValue<float>(BarStrokeWidthProperty); }
            set { this.SetValue(BarStrokeWidthProperty, value); }
        }

        /// <summary>
        /// Besides the bar thickness, this width also offsets the bar line, the area band and the
        /// label baseline.
        /// </summary>
        public static readonly BindableProperty BarStrokeWidthProperty = BindableProperty.Create(nameof(BarStrokeWidth), typeof(float), typeof(XamlAxisStyle), 8f);

        #endregion

        #region Scale

        /// <summary>
        /// Secondary ticks are drawn first and primary ticks over them. Both default to the same
        /// colour, and primary ticks are longer by default (18 against 8), so where the two
        /// coincide the primary tick covers the secondary one. Labels come last so they sit on top.
        /// </summary>
        protected virtual void DrawScale(IAxisDrawingContext drawingContext)
        {
            if (IsScaleSecondaryStepVisible)
            {
                DrawScaleSecondarySteps(drawingContext);
            }

            if (IsScalePrimaryStepVisible)
            {
                DrawScalePrimarySteps(drawingContext);
            }

            if (IsScaleLabelVisible)
            {
                DrawScaleLabelSteps(drawingContext);
            }
        }

        public bool IsScaleVisible
        {
            get { return this.GetValue<bool>(IsScaleVisibleProperty); }
            set { this.SetValue(IsScaleVisibleProperty, value); }
        }

        /// <summary>
        /// Defaults to false. While it is false, none of the tick or label flags has any effect,
        /// because DefaultAxisRenderer never calls DrawScale.
        /// </summary>
        public static readonly BindableProperty IsScaleVisibleProperty = BindableProperty.Create(nameof(IsScaleVisible), typeof(bool), typeof(XamlAxisStyle), false);

        #region Scales primary steps

        /// <summary>
        /// Ticks start at the bar line and grow into the rect. With Top they grow downward, with
        /// Bottom upward, and with Center both ways, giving twice the length. With Bottom, a rect
        /// bottom of 100, bar width 8 and length 18, each tick runs from 78 to 96.
        /// </summary>
        protected virtual void DrawScalePrimarySteps(IAxisDrawingContext drawingContext)
        {
            using (this.TimeTracker())
            {
                var primarySteps = GetScalePrimarySteps(drawingContext);
                using (var paint = new SKPaint
                {
                    Style = SKPaintStyle.Stroke,
                    StrokeCap = ScalePrimaryStrokeCap,
                    StrokeWidth = ScalePrimaryStepStrokeWidth,
                    Color = ScalePrimaryColor.ToSKColor()
                })
                {
                    var from = GetBarYPosition(drawingContext);
                    var to = from;
                    switch (BarPosition)
                    {
                        case AxisBarPosition.Top:
                            to += ScalePrimaryStepLength;
                            break;
                        case AxisBarPosition.Center:
                            from -= ScalePrimaryStepLength;
                            to += ScalePrimaryStepLength;
                            break;
                        case AxisBarPosition.Bottom:
                            from -= ScalePrimaryStepLength;
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }

                    foreach (var position in primarySteps)
                    {
                        drawingContext.Canvas.DrawVerticalLine(position, from, to, paint);
                    }
                }
            }
        }

        /// <summary>
        /// A zero step returns an empty array, so GetRange is never given a zero step. Otherwise
        /// the times from From to To are produced at ScalePrimaryStep spacing and mapped to x
        /// coordinates by the context.
        /// </summary>
        private float[] GetScalePrimarySteps(IDrawingContext drawingContext)
        {
            if (ScalePrimaryStep== TimeSpan.Zero)
            {
                return new float[0];
            }

            var steps = MathHelper.GetRange(drawingContext.From, drawingContext.To, ScalePrimaryStep);
            return steps.Select(x => drawingContext.MapValueToPosition(x)).ToArray();
        }

        public TimeSpan ScalePrimaryStep
        {
            get { return this.GetValue<TimeSpan>(ScalePrimaryStepProperty); }
            set { this.SetValue(ScalePrimaryStepProperty, value); }
        }

        /// <summary>
        /// The default spacing is 5 seconds. The spacing is a TimeSpan, so the axis range From and
        /// To are time values.
        /// </summary>
        public static readonly BindableProperty ScalePrimaryStepProperty = BindableProperty.Create(nameof(ScalePrimaryStep), typeof(TimeSpan), typeof(XamlAxisStyle), TimeSpan.FromSeconds(5));

        public bool IsScalePrimaryStepVisible
        {
            get { return this.GetValue<bool>(IsScalePrimaryStepVisibleProperty); }
            set { this.SetValue(IsScalePrimaryStepVisibleProperty, value); }
        }

        public static readonly BindableProperty IsScalePrimaryStepVisibleProperty = BindableProperty.Create(nameof(IsScalePrimaryStepVisible), typeof(bool), typeof(XamlAxisStyle), true);
        public float ScalePrimaryStepLength
        {
            get { return this.GetValue<float>(ScalePrimaryStepLengthProperty); }
            set { this.SetValue(ScalePrimaryStepLengthProperty, value); }
        }

        public static readonly BindableProperty ScalePrimaryStepLengthProperty = BindableProperty.Create(nameof(ScalePrimaryStepLength), typeof(float), typeof(XamlAxisStyle), 18f);

        public float ScalePrimaryStepStrokeWidth
        {
            get { return this.GetValue<float>(ScalePrimaryStepStrokeWidthProperty); }
            set { this.SetValue(ScalePrimaryStepStrokeWidthProperty, value); }
        }

        public static readonly BindableProperty ScalePrimaryStepStrokeWidthProperty = BindableProperty.Create(nameof(ScalePrimaryStepStrokeWidth), typeof(float), typeof(XamlAxisStyle), 4f);

        public Color ScalePrimaryColor
        {
            get { return this.GetValue<Color>(ScalePrimaryColorProperty); }
            set { this.SetValue(ScalePrimaryColorProperty, value); }
        }

        public static readonly BindableProperty ScalePrimaryColorProperty = BindableProperty.Create(nameof(ScalePrimaryColor), typeof(Color), typeof(XamlAxisStyle), Color.FromRgb(81, 157, 189));
        public SKStrokeCap ScalePrimaryStrokeCap
        {
            get { return this.GetValue<SKStrokeCap>(ScalePrimaryStrokeCapProperty); }
            set { this.SetValue(ScalePrimaryStrokeCapProperty, value); }
        }

        public static readonly BindableProperty ScalePrimaryStrokeCapProperty = BindableProperty.Create(nameof(ScalePrimaryStrokeCap), typeof(SKStrokeCap), typeof(XamlAxisStyle), SKStrokeCap.Round);
        #endregion

        #region Scales secondary steps

        /// <summary>
        /// Uses the same geometry as the primary ticks, with ScaleSecondaryStepLength and the
        /// secondary paint settings.
        /// </summary>
        protected virtual void DrawScaleSecondarySteps(IAxisDrawingContext drawingContext)
        {
            using (this.TimeTracker())
            {
                var secondarySteps = GetScaleSecondarySteps(drawingContext);
                using (var paint = new SKPaint
                {
                    Style = SKPaintStyle.Stroke,
                    StrokeCap = ScaleSecondaryStrokeCap,
                    StrokeWidth = ScaleSecondaryStepStrokeWidth,
                    Color = ScaleSecondaryColor.ToSKColor()
                })
                {
                    var from = GetBarYPosition(drawingContext);
                    var to = from;
                    switch (BarPosition)
                    {
                        case AxisBarPosition.Top:
                            to += ScaleSecondaryStepLength;
                            break;
                        case AxisBarPosition.Center:
                            from -= ScaleSecondaryStepLength;
                            to += ScaleSecondaryStepLength;
                            break;
                        case AxisBarPosition.Bottom:
                            from -= ScaleSecondaryStepLength;
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }

                    foreach (var position in secondarySteps)
                    {
                        drawingContext.Canvas.DrawVerticalLine(position, from, to, paint);
                    }
                }
            }
        }

        /// <summary>
        /// Handles a zero step the same way as the primary ticks. Any other step is passed to
        /// GetRange over the same From to To range and mapped to x coordinates.
        /// </summary>
        private float[] GetScaleSecondarySteps(IDrawingContext drawingContext)
        {
            if (ScaleSecondaryStep == TimeSpan.Zero)
            {
                return new float[0];
            }

            var steps = MathHelper.GetRange(drawingContext.From, drawingContext.To, ScaleSecondaryStep);
            return steps.Select(x => drawingContext.MapValueToPosition(x)).ToArray();
        }

        public TimeSpan ScaleSecondaryStep
        {
            get { return this.GetValue<TimeSpan>(ScaleSecondaryStepProperty); }
            set { this.SetValue(ScaleSecondaryStepProperty, value); }
        }

        /// <summary>
        /// The default spacing is 1 second, finer than the 5-second primary default.
        /// </summary>
        public static readonly BindableProperty ScaleSecondaryStepProperty = BindableProperty.Create(nameof(ScaleSecondaryStep), typeof(TimeSpan), typeof(XamlAxisStyle), TimeSpan.FromSeconds(1));

        public bool IsScaleSecondaryStepVisible
        {
            get { return this.GetValue<bool>(IsScaleSecondaryStepVisibleProperty); }
            set { this.SetValue(IsScaleSecondaryStepVisibleProperty, value); }
        }

        public static readonly BindableProperty IsScaleSecondaryStepVisibleProperty = BindableProperty.Create(nameof(IsScaleSecondaryStepVisible), typeof(bool), typeof(XamlAxisStyle), true);
        public float ScaleSecondaryStepLength
        {
            get { return this.GetValue<float>(ScaleSecondaryStepLengthProperty); }
            set { this.SetValue(ScaleSecondaryStepLengthProperty, value); }
        }

        public static readonly BindableProperty ScaleSecondaryStepLengthProperty = BindableProperty.Create(nameof(ScaleSecondaryStepLength), typeof(float), typeof(XamlAxisStyle), 8f);

        public float ScaleSecondaryStepStrokeWidth
        {
            get { return this.GetValue<float>(ScaleSecondaryStepStrokeWidthProperty); }
            set { this.SetValue(ScaleSecondaryStepStrokeWidthProperty, value); }
        }

        public static readonly BindableProperty ScaleSecondaryStepStrokeWidthProperty = BindableProperty.Create(nameof(ScaleSecondaryStepStrokeWidth), typeof(float), typeof(XamlAxisStyle), 4f);

        public Color ScaleSecondaryColor
        {
            get { return this.GetValue<Color>(ScaleSecondaryColorProperty); }
            set { this.SetValue(ScaleSecondaryColorProperty, value); }
        }

        public static readonly BindableProperty ScaleSecondaryColorProperty = BindableProperty.Create(nameof(ScaleSecondaryColor), typeof(Color), typeof(XamlAxisStyle), Color.FromRgb(81, 157, 189));
        public SKStrokeCap ScaleSecondaryStrokeCap
        {
            get { return this.GetValue<SKStrokeCap>(ScaleSecondaryStrokeCapProperty); }
            set { this.SetValue(ScaleSecondaryStrokeCapProperty, value); }
        }

        public static readonly BindableProperty ScaleSecondaryStrokeCapProperty = BindableProperty.Create(nameof(ScaleSecondaryStrokeCap), typeof(SKStrokeCap), typeof(XamlAxisStyle), SKStrokeCap.Round);
        #endregion

        #region Scale label

        /// <summary>
        /// No labels are drawn when the bar is centred; the method returns before any paint is
        /// created.
        /// </summary>
        protected virtual void DrawScaleLabelSteps(IAxisDrawingContext drawingContext)
        {
            if (BarPosition == AxisBarPosition.Center)
            {
                return;
            }

            using (this.TimeTracker())
            {
                var steps = GetScaleLabelSteps(drawingContext);
                using (var paint = new SKPaint
                {
                    Color = ScaleLabelColor.ToSKColor(),
                    TextSize = ScaleLabelTextSize,
                    Typeface = ScaleLabelTypeFace,
                    TextAlign = ScaleLabelTextAlign,
                    IsAntialias = true
                })
                {
                    // Both baselines are measured from 0 and from DrawingRect.Height, not from
                    // DrawingRect.Top, and both use ScalePrimaryStepLength even when primary ticks
                    // are hidden.
                    var y = 0f;
                    if (BarPosition == AxisBarPosition.Top)
                    {
                        var bounds = new SKRect();
                        paint.MeasureText("XX", ref bounds);

                        y = BarStrokeWidth + ScalePrimaryStepLength + bounds.Height + 4;
                    }
                    if (BarPosition == AxisBarPosition.Bottom)
                    {
                        // With a bottom bar, the baseline sits 4 units above the top of the
                        // primary ticks. With the defaults this is Height - 8 - 18 - 4, which is
                        // Height - 30.
                        y = drawingContext.DrawingRect.Height - BarStrokeWidth - ScalePrimaryStepLength - 4f;
                    }
                    
                    foreach (var step in steps)
                    {
                        // Each label's x is the mapped position of its time. With the default
                        // Center alignment the text is centred on that x. In the default ":ss"
                        // custom format, ':' becomes the culture's time separator and "ss" the
                        // two-digit seconds, so 12:00:15 is drawn as ":15" under the invariant
                        // culture.
                        drawingContext.Canvas.DrawText(step.ToString(ScaleLabelStepFormat), drawingContext.MapValueToPosition(step), y, paint);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the raw DateTime values rather than positions, because DrawScaleLabelSteps needs
        /// each value both for its text and for mapping to x. A zero step returns an empty array.
        /// </summary>
        private DateTime[] GetScaleLabelSteps(IDrawingContext drawingContext)
        {
            if (ScaleLabelStep== TimeSpan.Zero)
            {
                return new DateTime[0];
            }

            return MathHelper.GetRange(drawingContext.From, drawingContext.To, ScaleLabelStep).ToArray();
        }

        public string ScaleLabelStepFormat
        {
            get { return this.GetValue<string>(ScaleLabelStepFormatProperty); }
            set { this.SetValue(ScaleLabelStepFormatProperty, value); }
        }

        public static readonly BindableProperty ScaleLabelStepFormatProperty = BindableProperty.Create(nameof(ScaleLabelStepFormat), typeof(string), typeof(XamlAxisStyle), ":ss");

        public TimeSpan ScaleLabelStep
        {
            get { return this.GetValue<TimeSpan>(ScaleLabelStepProperty); }
            set { this.SetValue(ScaleLabelStepProperty, value); }
        }

        /// <summary>
        /// The default spacing of 15 seconds is three primary steps at their 5-second default.
        /// </summary>
        public static readonly BindableProperty ScaleLabelStepProperty = BindableProperty.Create(nameof(ScaleLabelStep), typeof(TimeSpan), typeof(XamlAxisStyle), TimeSpan.FromSeconds(15));

        public bool IsScaleLabelVisible
        {
            get { return this.GetValue<bool>(IsScaleLabelVisibleProperty); }
            set { this.SetValue(IsScaleLabelVisibleProperty, value); }
        }

        public static readonly BindableProperty IsScaleLabelVisibleProperty = BindableProperty.Create(nameof(IsScaleLabelVisible), typeof(bool), typeof(XamlAxisStyle), true);

        public Color ScaleLabelColor
        {
            get { return this.GetValue<Color>(ScaleLabelColorProperty); }
            set { this.SetValue(ScaleLabelColorProperty, value); }
        }

        public static readonly BindableProperty ScaleLabelColorProperty = BindableProperty.Create(nameof(ScaleLabelColor), typeof(Color), typeof(XamlAxisStyle), Color.FromRgb(81, 157, 189));

        public float ScaleLabelTextSize
        {
            get { return this.GetValue<float>(ScaleLabelTextSizeProperty); }
            set { this.SetValue(ScaleLabelTextSizeProperty, value); }
        }

        /// <summary>
        /// The default text size is 36. The top-bar baseline grows with it, because the height of
        /// "XX" is measured with this size.
        /// </summary>
        public static readonly BindableProperty ScaleLabelTextSizeProperty = BindableProperty.Create(nameof(ScaleLabelTextSize), typeof(float), typeof(XamlAxisStyle), 36f);
        public SKTextAlign ScaleLabelTextAlign
        {
            get { return this.GetValue<SKTextAlign>(ScaleLabelTextAlignProperty); }
            set { this.SetValue(ScaleLabelTextAlignProperty, value); }
        }

        public static readonly BindableProperty ScaleLabelTextAlignProperty = BindableProperty.Create(nameof(ScaleLabelTextAlign), typeof(SKTextAlign), typeof(XamlAxisStyle), SKTextAlign.Center);
        
        public SKTypeface ScaleLabelTypeFace
        {
            get { return this.GetValue<SKTypeface>(ScaleLabelTypeFaceProperty); }
            set { this.SetValue(ScaleLabelTypeFaceProperty, value); }
        }

        /// <summary>
        /// The default typeface is created once by the static initializer and is shared by every
        /// instance that does not set its own.
        /// </summary>
        public static readonly BindableProperty ScaleLabelTypeFaceProperty = BindableProperty.Create(nameof(ScaleLabelTypeFace), typeof(SKTypeface), typeof(XamlAxisStyle), SKTypeface.FromFamilyName("Arial", SKFontStyleWeight.Normal, SKFontStyleWidth.Normal, SKFontStyleSlant.Upright));

        #endregion

        #endregion

        #region Areas


        public Action<IAxisDrawingContext, IAxisArea> AxisAreaRenderer { get; }
       
        /// <summary>
        /// Fills one rectangle for the area. Its x span runs from the mapped From to the mapped To.
        /// Its y span starts at the bar's centre line and reaches past the bar's edge on the inner
        /// side by AreaHeight. With Bottom, a rect bottom of 100, bar width 8 and AreaHeight 8:
        /// barY = 96 - (4 + 8) = 84, areaBottom = 96, and the height is 12. With Center both sides
        /// extend, so the band is twice as tall. The method returns early when IsAreasVisible is
        /// false.
        /// </summary>
        protected virtual void DefaultAxisAreaRenderer(IAxisDrawingContext drawingContext, IAxisArea area)
        {
            if (!IsAreasVisible)
            {
                return;
            }

            using (this.TimeTracker())
            {
                using (var paint = new SKPaint
                {
                    Style = SKPaintStyle.Fill,
                    Color = AreaColor.ToSKColor()
                })
                {
                    var from = drawingContext.MapValueToCapPosition(area.From);
                    var to = drawingContext.MapValueToCapPosition(area.To);
                    // The variable starts as the bar's centre and, with Bottom or Center, becomes
                    // the rectangle's top edge. areaBottom starts at the same centre and becomes
                    // the rectangle's lower edge.
                    var barY = GetBarYPosition(drawingContext);
                    var areaBottom = barY;
                    var halfBarWidth = BarStrokeWidth / 2;
                    switch (BarPosition)
                    {
                        case AxisBarPosition.Top:
                            areaBottom += halfBarWidth + AreaHeight;
                            break;
                        case AxisBarPosition.Center:
                            barY -= (halfBarWidth + AreaHeight);
                            areaBottom += halfBarWidth + AreaHeight;
                            break;
                        case AxisBarPosition.Bottom:
                            barY -= (halfBarWidth + AreaHeight);
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }

                    // Uses the DrawRect overload that takes x, y, width and height, so the edges
                    // computed above are turned into a size here.
                    var width = to - @from;
                    var height = areaBottom - barY;
                    drawingContext.Canvas.DrawRect(@from, barY, width, height, paint);
                }
            }
        }

        public bool IsAreasVisible
        {
            get { return this.GetValue<bool>(IsAreasVisibleProperty); }
            set { this.SetValue(IsAreasVisibleProperty, value); }
        }

        public static readonly BindableProperty IsAreasVisibleProperty = BindableProperty.Create(nameof(IsAreasVisible), typeof(bool), typeof(XamlAxisStyle), true);

        public float AreaHeight
        {
            get { return this.GetValue<float>(AreaHeightProperty); }
            set { this.SetValue(AreaHeightProperty, value); }
        }

        public static readonly BindableProperty AreaHeightProperty = BindableProperty.Create(nameof(AreaHeight), typeof(float), typeof(XamlAxisStyle), 8f);

        public Color AreaColor
        {
            get { return this.GetValue<Color>(AreaColorProperty); }
            set { this.SetValue(AreaColorProperty, value); }
        }

        /// <summary>
        /// The default orange is shared with PointColor, which sets areas and points apart from the
        /// default blue of the bar and scale.
        /// </summary>
        public static readonly BindableProperty AreaColorProperty = BindableProperty.Create(nameof(AreaColor), typeof(Color), typeof(XamlAxisStyle), Color.FromRgb(233, 113, 22));

        #endregion

        #region Points

        public Action<IAxisDrawingContext, IAxisPoint> AxisPointRenderer { get; }

        /// <summary>
        /// Draws a filled, anti-aliased circle centred on the bar line at the point's mapped x.
        /// With the default radius of 16 against a default half bar width of 4, the dot stands out
        /// on both sides of the bar. The method returns early when IsPointsVisible is false.
        /// </summary>
        protected virtual void DefaultAxisPointRenderer(IAxisDrawingContext drawingContext, IAxisPoint point)
        {
            if (!IsPointsVisible)
            {
                return;
            }

            using (this.TimeTracker())
            {
                using (var paint = new SKPaint
                {
                    Style = SKPaintStyle.Fill,
                    IsAntialias = true,
                    Color = PointColor.ToSKColor()
                })
                {
                    // The x comes from MapValueToVisiblePosition, a different mapping from the
                    // MapValueToPosition used for ticks and labels and the MapValueToCapPosition
                    // used for areas.
                    var x = drawingContext.MapValueToVisiblePosition(point.Position);
                    var y = GetBarYPosition(drawingContext);
                    drawingContext.Canvas.DrawCircle(x, y, PointRadius, paint);
                }
            }
        }

        public bool IsPointsVisible
        {
            get { return this.GetValue<bool>(IsPointsVisibleProperty); }
            set { this.SetValue(IsPointsVisibleProperty, value); }
        }

        public static readonly BindableProperty IsPointsVisibleProperty = BindableProperty.Create(nameof(IsPointsVisible), typeof(bool), typeof(XamlAxisStyle), true);
        public Color PointColor
        {
            get { return this.GetValue<Color>(PointColorProperty); }
            set { this.SetValue(PointColorProperty, value); }
        }

        public static readonly BindableProperty PointColorProperty = BindableProperty.Create(nameof(PointColor), typeof(Color), typeof(XamlAxisStyle), Color.FromRgb(233, 113, 22));

        public float PointRadius
        {
            get { return this.GetValue<float>(PointRadiusProperty); }
            set { this.SetValue(PointRadiusProperty, value); }
        }

        /// <summary>
        /// The radius is in canvas units, the same units as BarStrokeWidth and the tick lengths.
        /// </summary>
        public static readonly BindableProperty PointRadiusProperty = BindableProperty.Create(nameof(PointRadius), typeof(float), typeof(XamlAxisStyle), 16f);

        #endregion

    }
}
