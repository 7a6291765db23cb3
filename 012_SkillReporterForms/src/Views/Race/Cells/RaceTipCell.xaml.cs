/*
 * Paints a race tip as a label and an SVG picture onto a SkiaSharp surface inside a Xamarin.Forms
 * cell. Every bindable property routes changes through RefreshSurface, which invalidates Surface
 * so the paint handler runs again. When TipType is set, the paint handler takes the image resource
 * name and label text from two converters. It then draws the text in a band at the bottom and the
 * picture centered and scaled. DrawTextInRect wraps the label by words when it is wider than the
 * surface.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using SkillReporter.Core.Models.Race;
using SkillReporter.Forms.Converters;
using SkillReporter.Forms.Infrastructure.Helpers;
using SkiaSharp;
using SkiaSharp.Extended.Svg;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;

namespace SkillReporter.Forms.Views.Race.Cells
{
    public partial class RaceTipCell
	{
        /// <summary>
        /// Both converters are created once per cell and reused on every paint.
        /// </summary>
        readonly RaceTipToImageConverter imageConverter = new RaceTipToImageConverter();
        readonly RaceTipToTextConverter textConverter = new RaceTipToTextConverter();

		public RaceTipCell()
		{
			InitializeComponent();
		}

		#region Bindings

        /// <summary>
        /// The default Undefined makes painting use Text and ImageSource exactly as they were set.
        /// </summary>
        public static readonly BindableProperty TipTypeProperty =
		BindableProperty.Create(nameof(TipType), typeof(RaceTipType), typeof(RaceTipCell), RaceTipType.Undefined,
                                propertyChanged: RefreshSurface, defaultBindingMode: BindingMode.OneWay);

        public RaceTipType TipType
        {
            get => (RaceTipType)GetValue(TipTypeProperty);
            set => SetValue(TipTypeProperty, value);
        }

        public static readonly BindableProperty ImageSourceProperty =
		BindableProperty.Create(nameof(ImageSource), typeof(string), typeof(RaceTipCell), string.Empty,
                                propertyChanged: RefreshSurface, defaultBindingMode: BindingMode.OneWay);

        public string ImageSource
        {
            get => (string)GetValue(ImageSourceProperty);
            set => SetValue(ImageSourceProperty, value);
        }

        /// <summary>
        /// Multiplies the fit-to-canvas scale; the default 0.5 draws the picture at half the
        /// largest size that fits while keeping its aspect ratio.
        /// </summary>
        public static readonly BindableProperty ImageScaleProperty =
			BindableProperty.Create(nameof(ImageScaleRequest), typeof(float), typeof(RaceTipCell), 0.5f,
                                propertyChanged: RefreshSurface, defaultBindingMode: BindingMode.OneWay);

        public float ImageScaleRequest
        {
            get => (float)GetValue(ImageScaleProperty);
            set => SetValue(ImageScaleProperty, value);
        }

        public static readonly BindableProperty TextProperty =
        BindableProperty.Create(nameof(Text), typeof(string), typeof(RaceTipCell), string.Empty,
                                propertyChanged: RefreshSurface, defaultBindingMode: BindingMode.OneWay);

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        /// <summary>
        /// Height in pixels of the bottom text band; with a 200 pixel surface and the default 40,
        /// the band's top edge is at 160.
        /// </summary>
        public static readonly BindableProperty LabelHeightProperty =
        BindableProperty.Create(nameof(LabelHeight), typeof(int), typeof(RaceTipCell), 40,
                                propertyChanged: RefreshSurface, defaultBindingMode: BindingMode.OneWay);

        public int LabelHeight
        {
            get => (int)GetValue(LabelHeightProperty);
            set => SetValue(LabelHeightProperty, value);
        }

        public static readonly BindableProperty FontSizeProperty =
        BindableProperty.Create(nameof(FontSize), typeof(int), typeof(RaceTipCell), 20,
                                propertyChanged: RefreshSurface, defaultBindingMode: BindingMode.OneWay);

        public int FontSize
        {
            get => (int)GetValue(FontSizeProperty);
            set => SetValue(FontSizeProperty, value);
        }

        /// <summary>
        /// The paint handler writes Text and ImageSource too, so a value it changes comes back here
        /// and schedules one more paint.
        /// </summary>
        private static void RefreshSurface(BindableObject bindable, object oldValue, object newValue)
        {
            // An empty string value does not trigger a redraw; any other change repaints the surface.
            if (newValue is string stringValue && string.IsNullOrEmpty(stringValue)) return;

            (bindable as RaceTipCell)?.Surface?.InvalidateSurface();
        }

        #endregion Bindings

        #region OnPaintSurface (text and image are drawn to Surface)

        private void OnPaintSurface(object sender, SKPaintSurfaceEventArgs e)
        {
            int width = e.Info.Width;
            int height = e.Info.Height;
            SKCanvas canvas = e.Surface.Canvas;
            // Font and SVG resources are read from the assembly that contains this cell.
            Assembly assembly = Assembly.GetExecutingAssembly();

            // Any tip other than Undefined overwrites Text and ImageSource on every paint, so values
            // set directly only show while TipType is Undefined.
            if (TipType != RaceTipType.Undefined)
            {
                ImageSource = (string)imageConverter.Convert(TipType, null, null, null);
                Text = (string)textConverter.Convert(TipType, null, null, null);
            }

            if (!string.IsNullOrEmpty(Text))
            {
                // DrawTextInRect reads only Top and Width from this rect.
                SKRect rect = new SKRect(0, height - LabelHeight, width, LabelHeight);

                // A missing font resource ends the whole paint, so the picture is skipped as well.
                Stream textStream = assembly.GetManifestResourceStream("SkillReporter.Forms.Resources.Fonts.Lato-Bold.ttf");
                if (textStream is null)
                {
                    return;
                }

                using (SKPaint paint = new SKPaint
                {
                    Color = Color.Black.ToSKColor()
                })
                using (SKTypeface typeface = SKTypeface.FromStream(textStream))
                {
                    // As with the stream, a font that cannot be read also skips drawing the
                    // picture.
                    if (typeface is null)
                    {
                        return;
                    }
                    // The text is drawn with the typeface SkiaHelper picks for the current locale.
                    paint.Typeface = SkiaHelper.GetTypefaceByCurrentLocale();
                    paint.TextSize = FontSize;
                    paint.IsAntialias = true;
                    // Center alignment makes each line's x the midpoint, which is why
                    // DrawTextInRect uses half the rect width.
                    paint.TextAlign = SKTextAlign.Center;
                    DrawTextInRect(canvas, Text, rect, paint);
                }
            }

            if (!string.IsNullOrEmpty(ImageSource))
            {
                SKSvg svg = new SKSvg();

                using (Stream svgStream = assembly.GetManifestResourceStream(ImageSource.Replace("resource://", string.Empty)))
                {
                    SKPicture picture = svg.Load(svgStream);

                    // If the SVG fails to load, the paint ends with only the label drawn.
                    if (picture is null)
                    {
                        return;
                    }

                    // Draw the picture centered, scaled relative to the canvas
                    SKRectI dest = e.Info.Rect;
                    SKRect src = picture.CullRect;
                    // Moving to the canvas center, scaling, then shifting by the picture's own
                    // center puts the picture's middle on the canvas middle.
                    canvas.Translate(dest.MidX, dest.MidY);
                    // For a 200x100 canvas and a 50x50 picture, min(4, 2) = 2, and times 0.5 gives
                    // a scale of 1.
                    canvas.Scale(ImageScaleRequest * Math.Min(dest.Width / src.Width, dest.Height / src.Height));
                    canvas.Translate(-src.MidX, -src.MidY);
                    canvas.DrawPicture(picture);
                    // Clearing the transforms keeps them from affecting anything drawn afterwards
                    // on this canvas.
                    canvas.ResetMatrix();
                }
            }
        }

        /// <summary>
        /// Greedy word wrap: the first baseline sits TextSize below the rect top, and each new line
        /// moves down by FontSpacing.
        /// </summary>
        private void DrawTextInRect(SKCanvas canvas, string text, SKRect rect, SKPaint paint)
        {
            float spaceWidth = paint.MeasureText(" ");
            float xText = rect.Width / 2;
            float yText = rect.Top + paint.TextSize;
            float width = paint.MeasureText(text);

            // Text that fits the full width is drawn as a single line.
            if (width <= rect.Width)
            {
                canvas.DrawText(text, xText, yText, paint);
                return;
            }

            width = 0;

            // Splits only on single spaces, so other whitespace stays inside words.
            string[] splittedText = text.Split(' ');
            List<string> stringList = new List<string>();

            for (int i = 0; i < splittedText.Length; i++)
            {
                float wordWidth = paint.MeasureText(splittedText[i]);
                // Each word adds its width plus one space. With a width of 100, a space of 5 and
                // words of 40, the running totals are 45, 90 and 135, so the third word starts a
                // new line.
                width += wordWidth + spaceWidth;
                if (width <= rect.Width)
                {
                    stringList.Add(splittedText[i]);
                }
                else
                {
                    canvas.DrawText(string.Join(" ", stringList), xText, yText, paint);
                    stringList.Clear();
                    stringList.Add(splittedText[i]);
                    width = 0;
                    yText += paint.FontSpacing;
                }
            }

            // Draws the words left over after the loop as the last line.
            if (stringList.Any())
            {
                canvas.DrawText(string.Join(" ", stringList), xText, yText, paint);
            }
        }
        #endregion OnPaintSurface (text and image are drawn to Surface)
    }
}
