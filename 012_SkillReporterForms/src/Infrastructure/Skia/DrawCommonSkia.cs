/*
 * Draws report widgets onto a caller-supplied SkiaSharp canvas: text, cards, tags, statistic
 * tiles, hint boxes and a circular score gauge. Every method changes the single shared SKPaint
 * (style, size, colour, typeface, bold), so each one sets the paint fields it needs before
 * drawing. Methods that measure text before setting a size depend on whatever the previous call
 * left in the paint. Most methods Save, Translate and Restore the canvas, so their coordinates are
 * local to the given x,y. Layout offsets are fixed constants in canvas units.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SkiaSharp;
using SkiaSharp.Extended.Svg;
using SkillReporter.Core.Infrastructure.Helpers;
using SkillReporter.Forms.Infrastructure.Helpers;
using Xamarin.Forms;
using static SkiaSharp.Views.Forms.Extensions;

namespace SkillReporter.Forms.Infrastructure.Skia
{
    /// <summary>
    /// The canvas and paint are supplied by the caller and only used here, never disposed.
    /// </summary>
    public class DrawCommonSkia
    {
        public SKCanvas Canvas { get; private set; }

        public SKPaint Paint { get; private set; }

        public DrawCommonSkia(SKCanvas canvas, SKPaint paint)
        {
            Canvas = canvas;
            Paint = paint;
        }

        /// <summary>
        /// Truncation trims one character at a time until the measured width fits maxWidth, then
        /// appends "...". The final string can therefore be slightly wider than maxWidth. maxWidth
        /// must not be negative, because trimming only stops once the width fits.
        /// </summary>
        public void Text(string text, float x, float y, float size, Color? color = null, bool isBold = false, int maxWidth = int.MaxValue, SKTextAlign textAlign = SKTextAlign.Left)
        {
            Paint.Style = SKPaintStyle.Fill;
            Paint.TextAlign = textAlign;
            Paint.TextSize = size;
            Paint.FakeBoldText = isBold;
            Paint.Color = color?.ToSKColor() ?? Color.Black.ToSKColor();

            // The typeface comes from the shared per-weight cache, and FakeBoldText is also set to
            // isBold.
            Paint.Typeface = SkiaHelper.GetTypefaceByCurrentLocale(isBold);

            var textWidth = Paint.MeasureText(text);
            if (textWidth > maxWidth)
            {
                while (textWidth > maxWidth)
                {
                    text = text.Remove(text.Length - 1);
                    textWidth = Paint.MeasureText(text);
                }

                text += "...";
            }

            Canvas.DrawText(text, x, y, Paint);
        }

        /// <summary>
        /// Wraps the text with SplitLines and centres the block vertically on the area's middle,
        /// using the paint's current size and colour. y is advanced before each draw, so each
        /// line's baseline sits one line height below the line's top. For example, with MidY 100
        /// and TextSize 10 the line height is 12; three lines give a 36-unit block starting at 82,
        /// with baselines at 94, 106 and 118.
        /// </summary>
        void MultiLinesText(string text, SKRect area)
        {
            Paint.Typeface = SkiaHelper.GetTypefaceByCurrentLocale();
            var lineheight = Paint.TextSize * 1.2f;
            var lines = SplitLines(text, Paint, area.Width);

            var textheight = lines.Count() * lineheight;
            var y = (area.MidY - textheight / 2f);
            foreach (var line in lines)
            {
                y += lineheight;
                var x = area.Left;
                Canvas.DrawText(line.Value, x, y, Paint);
            }
        }

        /// <summary>
        /// Outlines a width-by-height rounded rectangle at the canvas origin with a 1-unit
        /// DarkNeutrals stroke, then draws the icon and title inside it.
        /// </summary>
        public void Card(string imageName, int imageHeight, int imageWidth, string title, float width, float height)
        {
            const int cornerRadius = 8;
            Paint.Style = SKPaintStyle.Stroke;
            Paint.Color = StyleHelper.GetColor("DarkNeutrals").ToSKColor();
            Paint.StrokeWidth = 1;
            var rect = SKRect.Create(0, 0, width, height);
            Canvas.DrawRoundRect(rect, cornerRadius, cornerRadius, Paint);
            
            TitleCard(imageName, imageHeight, imageWidth, title);
        }

        /// <summary>
        /// Draws a grey rounded tag holding a 20x20 icon and a bold title. It returns the tag's
        /// right edge so callers can place the next tag after it.
        /// </summary>
        public float DetailsTag(float x, float y, string imageName, string title)
        {
            const int height = 24;
            const int cornerRadius = 3;
            const int titleOffset = 20;
            const int iOffset = 10;
            const int imageSize = 20;
            const int imagePadding = 12;

            const int imagePaddingY = 2;
            Canvas.Save();
            Canvas.Translate(x, y);

            Paint.TextSize = 14;
            Paint.TextAlign = SKTextAlign.Left;
            Paint.Style = SKPaintStyle.Fill;
            Paint.FakeBoldText = true;
            Paint.Typeface = SkiaHelper.GetTypefaceByCurrentLocale(true);

            var textBounds = new SKRect(); Paint.MeasureText(title, ref textBounds);

            // Width is the title's width plus 54 (two 12-unit paddings, plus 20 and 10). A 50-unit
            // title gives a 104-unit tag, and the method returns x + 104.
            var width = textBounds.Width + imagePadding * 2 + titleOffset + iOffset;
            Paint.Color = StyleHelper.GetColor("Light2Gray").ToSKColor();

            var rect = SKRect.Create(0, 0, width, height);
            Canvas.DrawRoundRect(rect, cornerRadius, cornerRadius, Paint);

            // The icon sits 12 units in and 2 units down, so it is centred in the 24-unit height.
            SkiaHelper.Image(Canvas, imageName, imagePadding, imagePaddingY, imageSize, imageSize);

            var titleX = titleOffset + iOffset + imagePadding;

            // Subtracting the text bounds' MidY from half the height puts the text's visual centre
            // on the tag's centre line.
            var titleY = height / 2 - textBounds.MidY;
            Text(title, titleX, titleY, 14, StyleHelper.GetColor("DarkGray"), true);
            
            Canvas.Restore();

            return x + width;
        }

        /// <summary>
        /// Fixed 33x24 grey tag with the score centred in both directions using the measured text
        /// bounds. It does not return a width, unlike DetailsTag.
        /// </summary>
        public void ScoreTag(float x, float y, int score)
        {
            const int height = 24;
            const int width = 33;
            const int cornerRadius = 3;
            
            Canvas.Save();
            Canvas.Translate(x, y);

            Paint.TextSize = 14;
            Paint.TextAlign = SKTextAlign.Left;
            Paint.Style = SKPaintStyle.Fill;
            Paint.FakeBoldText = true;
            Paint.Typeface = SkiaHelper.GetTypefaceByCurrentLocale(true);

            var textBounds = new SKRect(); Paint.MeasureText(score.ToString(), ref textBounds);
            
            Paint.Color = StyleHelper.GetColor("Light2Gray").ToSKColor();

            var rect = SKRect.Create(0, 0, width, height);
            Canvas.DrawRoundRect(rect, cornerRadius, cornerRadius, Paint);

            Paint.Color = Color.Black.ToSKColor();

            var textY = height / 2 - textBounds.MidY;
            var textX = width / 2 - textBounds.MidX;

            // Text sets the paint colour to DarkGray itself, so the colour assigned just above is
            // replaced.
            Text(score.ToString(), textX, textY, 14, StyleHelper.GetColor("DarkGray"), 
                true);

            Canvas.Restore();
        }

        /// <summary>
        /// The icon is drawn only when the SVG loaded a picture. The translate by (16,16) happens
        /// in that branch, so with an icon the title lands at (imageWidth + 26, 36) in card
        /// coordinates, and without one at (imageWidth + 10, 20).
        /// </summary>
        private void TitleCard(string imageName, int imageHeight, int imageWidth, string title)
        {
            const int padding = 10;
            const int titlePaddingY = 20;
            const int titleOffset = 16;
            const int cardCornerY = 16;

            Canvas.Save();
            var svg = SkiaHelper.LoadSvg(imageName);
            if (svg?.Picture != null)
            {
                // The scale factors stretch the SVG's cull rect to imageWidth by imageHeight. The
                // matrix applies only to the picture, not to the canvas.
                var scaleX = imageWidth / svg.Picture.CullRect.Width;
                var scaleY = imageHeight / svg.Picture.CullRect.Height;

                var matrix = SKMatrix.CreateScale(scaleX, scaleY);

                Canvas.Translate(titleOffset, cardCornerY);
            
                Canvas.DrawPicture(svg.Picture, ref matrix);
            }

            Paint.TextSize = 14;
            Paint.TextAlign = SKTextAlign.Left;
            Paint.Style = SKPaintStyle.Fill;
            Paint.FakeBoldText = false;
            Paint.Typeface = SkiaHelper.GetTypefaceByCurrentLocale();
            Paint.Color = StyleHelper.GetColor("DarkGray").ToSKColor();
        
            Canvas.DrawText(title, imageWidth + padding, titlePaddingY, Paint);
            Canvas.Restore();

        }

        /// <summary>
        /// Splits on newlines, then wraps each line greedily by words. A line breaks when the
        /// running width plus the next word's width (without its space) exceeds maxWidth. Each
        /// stored line keeps its trailing space, and that space is included in Width. For example,
        /// with maxWidth 100, a space of 5 and words of 40, 50 and 30: the running width goes 45,
        /// then 100 (since 95 fits), then 130 exceeds 100. The first two words become one line of
        /// width 100 and the third starts a new line at 35.
        /// </summary>
        private Line[] SplitLines(string text, SKPaint paint, float maxWidth)
        {
            var spaceWidth = paint.MeasureText(" ");
            return text
                .Split('\n')
                .SelectMany(line =>
                {
                    var lines = new List<Line>();
                    // StringSplitOptions.None keeps empty entries, so consecutive spaces produce
                    // zero-width words that still add a space.
                    var words = line.Split(new[] { " " }, StringSplitOptions.None);
                    var resultSentence = new System.Text.StringBuilder();
                    var resultWidth = 0f;
                    foreach (var word in words)
                    {
                        var nextWidth = paint.MeasureText(word);
                        var nextWidthWithSpace = nextWidth + spaceWidth;
                        var wordWithSpace = word + " ";
                        if (resultWidth + nextWidth > maxWidth)
                        {
                            lines.Add(new Line { Value = resultSentence.ToString(), Width= resultWidth });
                            resultSentence = new System.Text.StringBuilder(wordWithSpace);
                            resultWidth = nextWidthWithSpace;
                        }
                        else
                        {
                            resultSentence.Append(wordWithSpace);
                            resultWidth += nextWidthWithSpace;
                        }
                    }
                    lines.Add(new Line { Value = resultSentence.ToString(), Width = resultWidth });
                    return lines.ToArray();
                }).ToArray();
        }
        
        /// <summary>
        /// Lays out a 117-unit-wide column centred on its middle: an optional bold top title, an
        /// icon below it, a bold 16-size value at baseline 76, and a 12-size title. Disabled tiles
        /// draw their text in SlightlyLightGray.
        /// </summary>
        public void StatisticIconTitle(float x, float y, int imageHeight, int imageWidth, string image, string title, string value, 
            bool isEnable = true,Color? imageColor = null, string topTitle = null)
        {
            const int titleOffset = 107;
            const int cardWidth = 117;
            const int valueOffset = 76;
            
            var textBounds = new SKRect();

            Canvas.Save();
            Canvas.Translate(x, y);

            var originX = 0f;
            var originY = 0f;
            if (topTitle != null)
            {
                Paint.TextSize = 16;
                Paint.TextAlign = SKTextAlign.Left;
                Paint.Style = SKPaintStyle.Fill;
                Paint.FakeBoldText = true;
                Paint.Typeface = SkiaHelper.GetTypefaceByCurrentLocale(true);
                Paint.Color = isEnable ? Color.Black.ToSKColor() : StyleHelper.GetColor("SlightlyLightGray").ToSKColor();
                Paint.MeasureText(topTitle, ref textBounds);

                // The top title's baseline is at y 0, so its glyphs extend above the given y. The
                // icon is then pushed down by the title's height.
                originX = cardWidth / 2f - textBounds.MidX;
                Canvas.DrawText(topTitle, originX, originY, Paint);
                
                originY += textBounds.Height;
            }

            originX = cardWidth / 2f - imageWidth / 2f;
            // Image takes height before width, which matches the argument order used here. The
            // position is truncated to whole units.
            SkiaHelper.Image(Canvas, image, (int)originX,(int) originY, imageHeight, imageWidth);

            //value
            Paint.TextSize = 16;
            Paint.TextAlign = SKTextAlign.Left;
            Paint.Style = SKPaintStyle.Fill;
            Paint.FakeBoldText = true;
            Paint.Typeface = SkiaHelper.GetTypefaceByCurrentLocale(true);
            Paint.Color = isEnable ? Color.Black.ToSKColor() : StyleHelper.GetColor("SlightlyLightGray").ToSKColor();
            Paint.MeasureText(value, ref textBounds);

            originX = cardWidth / 2f - textBounds.MidX;
            Canvas.DrawText(value, originX, valueOffset, Paint);

            //title
            Paint.TextSize = 12;
            Paint.FakeBoldText = false;
            Paint.Typeface = SkiaHelper.GetTypefaceByCurrentLocale();
            Paint.MeasureText(title, ref textBounds);
            originX = cardWidth / 2f - textBounds.MidX;
            // The title baseline moves up by its own text height from 107, so taller text is
            // raised rather than pushed lower.
            originY = titleOffset - textBounds.Height;
            Canvas.DrawText(title, originX, originY, Paint);
            Canvas.Restore();
        }

        /// <summary>
        /// Rotates the canvas about the current origin and draws a radial segment from minRadius to
        /// maxRadius along the y axis. At angle 0 the segment points down the screen.
        /// </summary>
        public void Line(float angle, SKPaint strokePaint, int maxRadius, int minRadius)
        {
            Canvas.Save();
            Canvas.RotateDegrees(angle);
            Canvas.DrawLine(0, minRadius, 0, maxRadius, strokePaint);
            Canvas.Restore();
        }

        /// <summary>
        /// Draws a 297-wide hint box with a 32x32 icon, a coloured bold title and a wrapped
        /// description, and returns the box height so callers can stack hints. The height is 86 for
        /// a one-line description and 102 otherwise, whatever the number of lines.
        /// </summary>
        public int Hints(float x, float y, string imageName, string title, string description, bool isGood)
        {
            const int width = 297;
            const int height = 86;
            const int heightMore = 102;
            const int cornerRadius = 8;
            const int imagePadding = 15;
            const int imageHeight = 32;
            const int titlesPadding = 12;
            const int descriptionOffset = 12;

            Canvas.Save();
            Canvas.Translate(x, y);
            
            // The description is measured and wrapped with the paint as the previous drawing call
            // left it, before this method sets its own text size.
            var textBounds = new SKRect(); Paint.MeasureText(description, ref textBounds);
            var descriptionOffsetY = imagePadding + imageHeight + descriptionOffset + textBounds.Height / 2;

            // The rectangle has zero height, so MultiLinesText centres the description block on
            // its top edge, at descriptionOffsetY.
            var descriptionRect = SKRect.Create(imagePadding, descriptionOffsetY, width - imagePadding * 2, 0);

          
            var descriptionLines = SplitLines(description, Paint, descriptionRect.Width);
            var heightSuit = descriptionLines.Length <= 1? height : heightMore;

            var backgroundRect = SKRect.Create(0, 0, width, heightSuit);
            
            Paint.Style = SKPaintStyle.Fill;
            Paint.Color = isGood? StyleHelper.GetColor("LightGreen").ToSKColor():StyleHelper.GetColor("LightOrange").ToSKColor();
            Canvas.DrawRoundRect(backgroundRect, cornerRadius, cornerRadius, Paint);

            //hint color
            var hintColor = isGood? StyleHelper.GetColor("DarkGreen"):StyleHelper.GetColor("Brown");

            //hint image
            SkiaHelper.Image(Canvas, imageName, imagePadding,imagePadding,
                imageHeight,imageHeight);

            //title
            Paint.TextSize = 14;
            Paint.TextAlign = SKTextAlign.Left;
            Paint.Style = SKPaintStyle.Fill;
            Paint.FakeBoldText = true;
            Paint.Typeface = SkiaHelper.GetTypefaceByCurrentLocale(true);
            Paint.MeasureText(title, ref textBounds);
            var titleX = imagePadding + imageHeight + titlesPadding;
            // Places the title baseline so the text is roughly centred on the icon's vertical
            // middle: 15 + 16 + half the text height.
            var titleY = imagePadding + (imageHeight / 2) + textBounds.Height / 2;
            
            Text(title, titleX, titleY, 14, hintColor, true);

            //description
            Paint.FakeBoldText = false;
            Paint.Color = Color.Black.ToSKColor();
            MultiLinesText(description, descriptionRect);
            Canvas.Restore();

            return heightSuit;
        }

        /// <summary>
        /// Draws the 160-unit score gauge at x,y, then the score and title near its centre. The
        /// score's baseline is the fixed value 136 and does not move with y. The score is measured
        /// with the paint's current size before Text switches to 22.
        /// </summary>
        public void ScoreView(int score, string title, int x, int y, int goodScore = 80)
        {
            const int diameter = 160;
            const int scoreOffset = 136;
            
            PaintRadialProgress(score, x, y, diameter, goodScore);

            var textBounds = new SKRect(); Paint.MeasureText(score.ToString(), ref textBounds);
            // Subtracting the full text width places the score's right edge at the gauge's
            // horizontal centre.
            var scoreX = (x + diameter / 2) - (textBounds.Width);
            Text(score.ToString(), scoreX, scoreOffset, 22, isBold: true, maxWidth: int.MaxValue);

            Paint.MeasureText(title, ref textBounds);
            var titleX = x + diameter / 2 - textBounds.Width / 3;
            var titleY = y + diameter / 2 + textBounds.Height;
            Text(title, titleX, titleY, 14, maxWidth: int.MaxValue);
        }

        /// <summary>
        /// Draws a ring between radius 80 and 60 for a 160 diameter, clamping the value to at most
        /// 100. The ring is solid green when the value reaches goodScore and hatched orange
        /// otherwise. The part beyond the progress angle is then covered with 1-degree grey lines.
        /// </summary>
        private void PaintRadialProgress(int value, int x, int y, int diameter, int goodScore)
        {
            const int shadowSpreadRadius = 3;
            
            const int strokeWidth = 20;
            var orange = StyleHelper.GetColor("Orange");
            
            if (value > 100)
            {
                value = 100;
            }
            
            Canvas.Save();
            // Moving the origin to the circle's centre lets the ring helpers and Line draw around
            // (0,0).
            Canvas.Translate(x + diameter / 2, y + diameter / 2);

            if (value > 100)
            {
                value = 100;
            }

            var maxRadius = diameter / 2;
            var minRadius = diameter / 2 - strokeWidth;
            using (var strokePaint = new SKPaint
            {
                Style = SKPaintStyle.Fill,
                StrokeWidth = strokeWidth,
                StrokeCap = SKStrokeCap.Round,
                IsAntialias = true
            })
            {
                // This inner Save/Restore undoes the -45 degree rotation that DrawNegative
                // applies, before the 180-degree turn below.
                Canvas.Save();
                if (value >= goodScore)
                {
                    DrawPositive(strokePaint, maxRadius, minRadius);
                }
                else
                {
                    DrawNegative(strokePaint, maxRadius, minRadius);
                }

                Canvas.Restore();

                // Turning by 180 degrees makes Line's angle 0 point up, so progress is measured
                // clockwise from the top.
                Canvas.RotateDegrees(180);

                strokePaint.Style = SKPaintStyle.Stroke;
                strokePaint.StrokeWidth = shadowSpreadRadius;
                strokePaint.Color = StyleHelper.GetColor("DarkNeutrals").ToSKColor();

                // 3.6 degrees per point maps 0 to 100 onto a full turn. For example, value 50
                // gives angle 180, and grey lines are drawn from 183 to 359 degrees, with the
                // 3-degree offset leaving a gap after the filled arc. At 100 the loop is skipped.
                var angle = 3.6f * value;
                for (float i = angle + shadowSpreadRadius; i <= 359f; i += 1)
                    this.Line(i, strokePaint, maxRadius, minRadius);

                // Marker lines at 359 degrees and, below goodScore, at the progress angle mark the
                // ends of the filled arc. A full score draws neither.
                if (value < 100)
                {
                    strokePaint.Color = value >= goodScore? SKColors.White: orange.ToSKColor();
                    this.Line(359, strokePaint, maxRadius, minRadius);

                    if (value < goodScore)
                        this.Line(angle, strokePaint, maxRadius, minRadius);
                }
            }

            Canvas.Restore();
        }

        /// <summary>
        /// Fills the outer circle with orange diagonal hatching and outlines it, then punches a
        /// white inner circle and outlines that in orange, leaving a hatched ring.
        /// </summary>
        private void DrawNegative(SKPaint strokePaint, int maxRadius, int minRadius)
        {
            const float dashSize = 2.5f;
            const int borderWidth = 3;
            var orange = StyleHelper.GetColor("Orange").ToSKColor();

            // The 2D-line effect makes evenly spaced 2.5-unit hatch lines, and the -45 degree
            // rotation below slants them. PathEffect is cleared straight after that one fill so
            // the borders draw solid.
            var dashEffect = SKPathEffect.CreateDash(new[] {5f, 0f}, 0);
            var shadowEffect = SKPathEffect.Create2DLine(dashSize, SKMatrix.CreateScale(1, 8));
            strokePaint.PathEffect = SKPathEffect.CreateCompose(dashEffect, shadowEffect);
            strokePaint.Color = orange;

            Canvas.RotateDegrees(-45);
            Canvas.DrawCircle(0, 0, maxRadius, strokePaint);
            strokePaint.PathEffect = null;

            strokePaint.Style = SKPaintStyle.Stroke;
            strokePaint.StrokeWidth = borderWidth;
            Canvas.DrawCircle(0, 0, maxRadius, strokePaint);

            strokePaint.Style = SKPaintStyle.Fill;
            strokePaint.Color = SKColors.White;
            Canvas.DrawCircle(0, 0, minRadius, strokePaint);

            strokePaint.Style = SKPaintStyle.Stroke;
            strokePaint.Color = SKColors.White;
            strokePaint.StrokeWidth = borderWidth;
            strokePaint.Color = orange;

            Canvas.DrawCircle(0, 0, minRadius, strokePaint);
        }
        /// <summary>
        /// A green outer disc covered by a white inner disc leaves a solid green ring 20 units
        /// wide.
        /// </summary>
        private void DrawPositive(SKPaint strokePaint, int maxRadius, int minRadius)
        {
            strokePaint.Color = StyleHelper.GetColor("Green").ToSKColor();
            Canvas.DrawCircle(0, 0, maxRadius, strokePaint);
            strokePaint.Color = SKColors.White;
            Canvas.DrawCircle(0, 0, minRadius, strokePaint);
        }
    }

    /// <summary>
    /// One wrapped line from SplitLines: its text, and its measured width including trailing
    /// spaces.
    /// </summary>
    public class Line
    {
        public string Value { get; set; }
        public float Width { get; set; }
    }
}
