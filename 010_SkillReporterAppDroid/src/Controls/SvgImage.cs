/*
 * A SkiaSharp canvas view that draws an SKSvg picture scaled to fit and centred in the view;
 * assigning SvgSource stores it and calls Invalidate so the surface repaints.
 */
using Android.Content;
using Android.Graphics;
using Android.Views;
using SkiaSharp;
using SkiaSharp.Extended.Svg;
using SkiaSharp.Views.Android;
using System;

namespace SkillReporter.App.Droid.Controls
{
    public class SvgImage : SKCanvasView
    {
        SKSvg svgSource;
        public SKSvg SvgSource
        {
            get => svgSource;
            set
            {
                svgSource = value;
                Invalidate();
            }
        }

        public SvgImage(Context context) : base(context)
        {
        }

        public SvgImage(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs)
        {
        }

        public SvgImage(Context context, Android.Util.IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        protected SvgImage(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        protected override void OnPaintSurface(SKPaintSurfaceEventArgs args)
        {
            base.OnPaintSurface(args);

            var canvas = args.Surface.Canvas;
            canvas.Clear();

            if(SvgSource == null)
            {
                // With no source the view hides itself, and assigning a source later does not undo
                // this, so callers set Visibility themselves, as SelectedAdapter does.
                this.Visibility = ViewStates.Gone;
                return;
            }

            var info = args.Info;

            canvas.Translate(info.Width / 2f, info.Height / 2f);
            var rect = SvgSource.ViewBox;
            var xRatio = info.Width / rect.Width;
            var yRatio = info.Height / rect.Height;
            // The smaller ratio keeps the aspect ratio and the translations on either side of the
            // scale centre the drawing: a 100x50 view with a 24x24 viewBox gives 4.17 and 2.08, so
            // 2.08 is used and the picture is drawn 50 px square.
            var ratio = Math.Min(xRatio, yRatio);
            canvas.Scale(ratio);
            canvas.Translate(-rect.MidX, -rect.MidY);
            canvas.DrawPicture(SvgSource.Picture);
        }
    }
}
