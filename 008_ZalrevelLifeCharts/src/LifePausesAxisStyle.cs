/*
 * Extends the striped and solid life-axis areas with duration labels for pause areas, drawn on
 * grey boxes in a bold anti-aliased font. A pause that has a shock gets two labels, before and
 * after the shock time, split by a vertical shock line; a plain pause gets one label against the
 * box's right edge. Label positions come from the box built by GetAreaRect, and text size scales
 * with the drawing height. The subclass owns three more paints, which it disposes before the base
 * ones.
 */
using Zalrevel.Life.Charts.Abstractions;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;
using Color = Xamarin.Forms.Color;

namespace Zalrevel.Life.Charts
{
    public class LifePausesAxisStyle : LifeAxisStyle
    {
        private const float DefaultRelativeTextHeight = 0.5f;
        /// <summary>
        /// Fraction of the drawing height by which the text baseline is raised above the label
        /// box's bottom edge.
        /// </summary>
        private readonly float _relativeTextBottomMargin = 0.13f;

        #region Bindable Properties

        public static readonly BindableProperty IsTimeLabelVisibleProperty =
            BindableProperty.Create(nameof(IsTimeLabelVisible), typeof(bool), typeof(LifePausesAxisStyle), true);

        /// <summary>
        /// Appended directly after each duration text, with no separator.
        /// </summary>
        public static readonly BindableProperty UnitsProperty =
            BindableProperty.Create(nameof(Units), typeof(string), typeof(LifePausesAxisStyle),
                string.Empty);

        public static readonly BindableProperty RelativeTextHeightProperty =
            BindableProperty.Create(nameof(RelativeTextHeight), typeof(float), typeof(LifePausesAxisStyle),
                DefaultRelativeTextHeight);

        #endregion

        #region Public properties

        public Color TextColor { get; }
        public Color BackgroundTextColor { get; }
        public Color ShockLineColor { get; }
        public float ShockLineWidth { get; }

        public bool IsTimeLabelVisible
        {
            get => GetValue<bool>(IsTimeLabelVisibleProperty);
            set => SetValue(IsTimeLabelVisibleProperty, value);
        }
        public string Units
        {
            get => GetValue<string>(UnitsProperty);
            set => SetValue(UnitsProperty, value);
        }
        public float RelativeTextHeight
        {
            get => GetValue<float>(RelativeTextHeightProperty);
            set => SetValue(RelativeTextHeightProperty, value);
        }
        #endregion

        #region SKPainters

        public SKPaint TextRectPaint { get; }
        public SKPaint FontPaint { get; }
        public SKPaint ShockLinePaint { get; }

        #endregion

        #region Constructors

        public LifePausesAxisStyle()
        {
            TextColor = Color.FromHex("#FAFAFA");
            BackgroundTextColor = Color.FromHex("#767676");
            ShockLineColor = Color.FromHex("#276D8B");
            ShockLineWidth = 4.0f;
            FontPaint = new SKPaint();
            ShockLinePaint = new SKPaint();
            TextRectPaint = new SKPaint();

            // Runs after the base constructor, so the base paints and visibility flags already
            // exist when these paints are set up.
            InitializePaints();
        }

        #endregion

        #region LifeAxisStyle members

        /// <summary>
        /// The label is drawn first, and the base then draws the area box (if areas are visible).
        /// The labels do not depend on IsAreasVisible, and areas that are not pauses get only the
        /// base drawing.
        /// </summary>
        protected sealed override void DefaultAxisAreaRenderer(IAxisDrawingContext drawingContext, ILifeAxisArea area)
        {
            if (area is ILifePauseArea pauseArea && IsTimeLabelVisible)
            {
                var areaRect = GetAreaRect(drawingContext, area);

                DrawText(drawingContext, pauseArea, areaRect);
            }

            base.DefaultAxisAreaRenderer(drawingContext, area);
        }

        #endregion

        #region Private drawing methods

        private void DrawText(IAxisDrawingContext drawingContext, ILifePauseArea pauseArea, SKRect rect)
        {
            // The font size follows the drawing height; for example, a height of 80 with the
            // default 0.5 gives a text size of 40.
            FontPaint.TextSize = drawingContext.DrawingRect.Height * RelativeTextHeight;

            if (pauseArea is ILifePauseAreaWithShock pauseWithShock)
            {
                DrawTextesForShockPause(drawingContext, pauseWithShock, rect);
            }
            else
            {
                DrawTextForSimplePause(drawingContext, pauseArea, rect);
            }
        }

        private void DrawTextesForShockPause(IAxisDrawingContext drawingContext, ILifePauseAreaWithShock pauseWithShock,
            SKRect rect)
        {
            var textPre = pauseWithShock.PreshockDurationText + Units;
            var textPost = pauseWithShock.PostshockDurationText + Units;
            var shockLinePosition = drawingContext.MapValueToCapPosition(pauseWithShock.ShockTime);

            // A zero position is treated as lying at or before the start of the axis. The shock
            // time is reflected around From and the position is negated; for example, with From 10
            // and ShockTime 7, time 13 is mapped and its x is used with a minus sign.
            if (shockLinePosition == 0)
            {
                var mirroredShockTime = drawingContext.From + (drawingContext.From - pauseWithShock.ShockTime);
                var mirroredShockPosition = drawingContext.MapValueToCapPosition(mirroredShockTime);
                shockLinePosition = -mirroredShockPosition;
            }

            var textWidthPre = FontPaint.MeasureText(textPre);

            var testRectPre = new SKRect();
            FontPaint.MeasureText(textPre, ref testRectPre);

            var rectPreLeft = rect.Left;
            var rectPreRight = rect.Left + textWidthPre;

            // The pre-shock label must end at the shock line. For example, with left 100, width 50
            // and the line at 130, the label shifts to 80..130.
            if (rectPreRight > shockLinePosition)
            {
                rectPreLeft = rect.Left - (rectPreRight - shockLinePosition);
                rectPreRight = shockLinePosition;
            }

            // Label boxes run from the area top to two thirds of rect.Bottom; the baseline sits
            // above that by the bottom margin.
            var textRectPre = new SKRect(rectPreLeft, rect.Top, rectPreRight, rect.Bottom / 3 * 2);
            drawingContext.Canvas.DrawRect(textRectPre, TextRectPaint);
            drawingContext.Canvas.DrawText(textPre, rectPreLeft + 1,
                rect.Bottom / 3 * 2 - (_relativeTextBottomMargin * drawingContext.DrawingRect.Height), FontPaint);

            var textWidthPost = FontPaint.MeasureText(textPost);
            var testRectPost = new SKRect();
            FontPaint.MeasureText(textPost, ref testRectPost);

            // The post-shock label always starts at the shock line, with its text inset by 3.
            var textPostLeft = shockLinePosition;
            var textPostRight = shockLinePosition + textWidthPost;

            var textRectPont = new SKRect(textPostLeft, rect.Top, textPostRight, rect.Bottom / 3 * 2);
            drawingContext.Canvas.DrawRect(textRectPont, TextRectPaint);

            drawingContext.Canvas.DrawText(textPost, shockLinePosition + 3,
                rect.Bottom / 3 * 2 - (_relativeTextBottomMargin * drawingContext.DrawingRect.Height), FontPaint);

            // Drawn last so the line, spanning the full drawing height, sits over both labels.
            drawingContext.Canvas.DrawLine(
                new SKPoint(shockLinePosition, 0),
                new SKPoint(shockLinePosition, drawingContext.DrawingRect.Height),
                ShockLinePaint);
        }

        private void DrawTextForSimplePause(IAxisDrawingContext drawingContext,
            ILifePauseArea pauseArea, SKRect rect)
        {
            var text = pauseArea.DurationText + Units;
            var textWidth = FontPaint.MeasureText(text);

            var testRect = new SKRect();
            FontPaint.MeasureText(text, ref testRect);

            // Right-aligned with 3 px of padding on each side of the text; for example, with right
            // 300 and width 40, the box spans 254..300 and the text starts at 257.
            var textRect = new SKRect(rect.Right - textWidth - 6, rect.Top, rect.Right, rect.Bottom / 3 * 2);
            drawingContext.Canvas.DrawRect(textRect, TextRectPaint);
            drawingContext.Canvas.DrawText(text, rect.Right - textWidth - 3,
                rect.Bottom / 3 * 2 - (_relativeTextBottomMargin * drawingContext.DrawingRect.Height), FontPaint);
        }

        #endregion

        private void InitializePaints()
        {
            FontPaint.Color = TextColor.ToSKColor();
            FontPaint.IsAntialias = true;
            FontPaint.IsStroke = false;
            FontPaint.FakeBoldText = true;

            TextRectPaint.Color = BackgroundTextColor.ToSKColor();
            TextRectPaint.Style = SKPaintStyle.Fill;

            ShockLinePaint.Color = ShockLineColor.ToSKColor();
            ShockLinePaint.Style = SKPaintStyle.Stroke;
            ShockLinePaint.StrokeWidth = ShockLineWidth;
        }

        /// <summary>
        /// Releases this class's paints, then lets the base release its own four.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            FontPaint?.Dispose();
            ShockLinePaint?.Dispose();
            TextRectPaint?.Dispose();

            base.Dispose(disposing);
        }
    }
}
