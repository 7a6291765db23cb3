/*
 * Styles an axis that draws each life area as a box spanning the area's From–To range: good areas
 * as a solid fill, bad areas as a border with diagonal stripes. The constructor fixes the colours
 * and widths, builds the paints from them, binds the renderer delegates and then sets the base
 * visibility flags so that only areas are shown. GetAreaRect is shared with subclasses, so labels
 * can align with the box. The vertical extent comes either from two relative bindable values or
 * from the base bar position. Disposing releases the four owned SKPaint objects.
 */
using System;
using Zalrevel.Helpers;
using Zalrevel.Life.Charts.Abstractions;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Color = Xamarin.Forms.Color;

namespace Zalrevel.Life.Charts
{
    public class LifeAxisStyle : XamlAxisStyle, ILifeAxisStyle, IDisposable
    {
        #region Bindable Properties

        /// <summary>
        /// A negative value, such as the default -1, means unset; zero counts as set.
        /// </summary>
        public static readonly Xamarin.Forms.BindableProperty AreaStartRelativeYPositionProperty =
            Xamarin.Forms.BindableProperty.Create(nameof(AreaStartRelativeYPosition), typeof(float), typeof(LifeAxisStyle), -1f);

        /// <summary>
        /// Also negative when unset. Its converted value becomes the bottom edge itself, measured
        /// from the top of DrawingRect, not a height added to the top.
        /// </summary>
        public static readonly Xamarin.Forms.BindableProperty AreaRelativeHeightProperty =
            Xamarin.Forms.BindableProperty.Create(nameof(AreaRelativeHeight), typeof(float), typeof(LifeAxisStyle), -1f);

        #endregion

        #region Public properties

        public Color BadEventColor { get; }
        public Color GoodEventColor { get; }
        public float BorderWidth { get; }
        public float StripeWidth { get; }
        public float StripesInterval { get; }

        public float AreaStartRelativeYPosition
        {
            get => GetValue<float>(AreaStartRelativeYPositionProperty);
            set => SetValue(AreaStartRelativeYPositionProperty, value);
        }

        public float AreaRelativeHeight
        {
            get => GetValue<float>(AreaRelativeHeightProperty);
            set => SetValue(AreaRelativeHeightProperty, value);
        }

        /// <summary>
        /// Bound to the virtual method, so a subclass override is what runs through this delegate.
        /// </summary>
        public Action<IAxisDrawingContext, ILifeAxisArea> AxisAreaRenderer { get; }
        public Action<IAxisDrawingContext, ILifeAxisPoint> AxisPointRenderer { get; }

        #endregion

        #region SKPainters

        public SKPaint BadBackgroundPaint { get; }

        public SKPaint BorderPaint { get; }
        public SKPaint LinePaint { get; }
        public SKPaint GoodRectPaint { get; }

        #endregion

        #region Constructors

        public LifeAxisStyle()
        {
            GoodEventColor = Color.FromHex("#37A851");
            BadEventColor = Color.FromHex("#E97116");
            BorderWidth = 4.0f;
            StripeWidth = 5.0f;
            StripesInterval = 15.0f;

            AxisAreaRenderer = DefaultAxisAreaRenderer;
            AxisPointRenderer = DefaultAxisPointRenderer;

            BorderPaint = new SKPaint();
            BadBackgroundPaint = new SKPaint();
            LinePaint = new SKPaint();
            GoodRectPaint = new SKPaint();

            // This must follow the assignments above, because the paints read the colours and
            // widths; those getter-only values are not read again later.
            InitializePaint();
            // Switches off points, scale labels, scale steps and the bar, and switches areas on.
            Initialize();
        }

        #endregion

        #region Drawing

        /// <summary>
        /// Returns without drawing when IsAreasVisible is false; otherwise IsGood chooses between
        /// the solid and the striped box.
        /// </summary>
        protected virtual void DefaultAxisAreaRenderer(IAxisDrawingContext drawingContext, ILifeAxisArea area)
        {
            if (!IsAreasVisible)
                return;

            var areaRect = GetAreaRect(drawingContext, area);
            if (area.IsGood)
                DrawGoodRect(drawingContext, areaRect);
            else
                DrawBadRect(drawingContext, areaRect);
        }

        /// <summary>
        /// Left and right come from mapping From and To; the branches below choose only top and
        /// bottom.
        /// </summary>
        protected SKRect GetAreaRect(IAxisDrawingContext drawingContext, ILifeAxisArea area)
        {
            var left = drawingContext.MapValueToCapPosition(area.From);
            var right = drawingContext.MapValueToCapPosition(area.To);

            float top, bottom;

            if (IsSetRelativeAreaYPosition())
            {
                top = (float) MathHelper.GetAbsoluteValueFromRelative(
                    drawingContext.DrawingRect.Height,
                    AreaStartRelativeYPosition);

                if (IsSetRelativeAreaHeight())
                {
                    bottom = (float) MathHelper.GetAbsoluteValueFromRelative(
                        drawingContext.DrawingRect.Height,
                        AreaRelativeHeight);
                }
                else
                {
                    // With no relative height, the box runs to the bottom of the drawing rect.
                    bottom = drawingContext.DrawingRect.Height;
                }
            }
            else
            {
                // In bar mode the box grows from the bar line by half the bar stroke plus
                // AreaHeight. For example, with the bar at y=50, BarStrokeWidth 4 and AreaHeight
                // 10, Top gives 50..62, Center gives 38..62 and Bottom gives 38..50.
                top = GetBarYPosition(drawingContext);
                bottom = top;

                var halfOfStrokeWidth = BarStrokeWidth / 2;
                switch (BarPosition)
                {
                    case AxisBarPosition.Top:
                        bottom += halfOfStrokeWidth + AreaHeight;
                        break;
                    case AxisBarPosition.Center:
                        top -= halfOfStrokeWidth + AreaHeight;
                        bottom += halfOfStrokeWidth + AreaHeight;
                        break;
                    case AxisBarPosition.Bottom:
                        top -= halfOfStrokeWidth + AreaHeight;
                        break;
                    default:
                        // Any BarPosition outside the three cases throws instead of returning a
                        // rectangle.
                        throw new ArgumentOutOfRangeException();
                }
            }

            return new SKRect(left, top, right, bottom);
        }

        private void DrawBadRect(IAxisDrawingContext drawingContext, SKRect rect)
        {
            // Save and Restore bracket the clip, so later drawing on the canvas is not cut to this
            // box.
            drawingContext.Canvas.Save();

            drawingContext.Canvas.ClipRect(
                rect,
                SKClipOperation.Intersect,
                true);

            // The white fill goes down before the border stroke so that it does not cover the
            // border.
            drawingContext.Canvas.DrawRect(rect, BadBackgroundPaint);
            drawingContext.Canvas.DrawRect(rect, BorderPaint);

            // Stripes are 45° diagonals from rect.Top down to rect.Bottom, one every StripesInterval.
            // The loop runs 100 px past the right edge so lines that start to the right still
            // sweep across the box. The clip set above cuts everything to the rectangle.
            for (var i = rect.Left; i < rect.Right + 100; i += StripesInterval)
            {
                drawingContext.Canvas.DrawLine(
                    new SKPoint(i, rect.Top),
                    new SKPoint(i - rect.Height, rect.Bottom),
                    LinePaint);
            }

            // For a box with left 0, right 60 and interval 15, the loop drew 11 stripes, at i = 0,
            // 15, …, 150.
            drawingContext.Canvas.Restore();
        }

        private void DrawGoodRect(IAxisDrawingContext drawingContext, SKRect rect)
        {
            drawingContext.Canvas.DrawRect(rect, GoodRectPaint);
        }

        #endregion

        #region Private methods

        private void Initialize()
        {
            IsPointsVisible = false;
            IsScaleLabelVisible = false;
            IsScalePrimaryStepVisible = false;
            IsScaleSecondaryStepVisible = false;
            IsBarVisible = false;
            IsAreasVisible = true;
        }

        private void InitializePaint()
        {
            BadBackgroundPaint.Style = SKPaintStyle.Fill;
            BadBackgroundPaint.Color = Color.White.ToSKColor();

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
        /// Tested before the height, so AreaRelativeHeight has no effect unless a start position is
        /// also set.
        /// </summary>
        private bool IsSetRelativeAreaYPosition() =>
            AreaStartRelativeYPosition >= 0;

        private bool IsSetRelativeAreaHeight() =>
            AreaRelativeHeight >= 0;

        #endregion

        #region IDisposable region

        /// <summary>
        /// Each paint is disposed whatever the value of disposing; subclasses dispose their own
        /// paints first and then call this.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            GoodRectPaint?.Dispose();
            BadBackgroundPaint?.Dispose();
            LinePaint?.Dispose();
            BorderPaint?.Dispose();
        }

        public void Dispose()
        {
            Dispose(true);
        }

        #endregion
    }
}
