// Stand-in for SkiaSharp.Views.Android's SKCanvasView: an Android view drawn with SkiaSharp. There
// is no window here, so Invalidate paints at once into an offscreen surface of the view's measured
// width (square) and keeps the image.
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;

namespace SkiaSharp.Views.Android
{
    public class SKPaintSurfaceEventArgs : EventArgs
    {
        public SKPaintSurfaceEventArgs(SKSurface surface, SKImageInfo info)
        {
            Surface = surface;
            Info = info;
        }

        public SKSurface Surface { get; }
        public SKImageInfo Info { get; }
    }

    public class SKCanvasView : global::Android.Views.View
    {
        public SKCanvasView(Context context) : base(context)
        {
        }

        public SKCanvasView(Context context, IAttributeSet attrs) : base(context)
        {
        }

        public SKCanvasView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context)
        {
        }

        protected SKCanvasView(IntPtr javaReference, JniHandleOwnership transfer) : base(null)
        {
        }

        /// <summary>The image of the last paint; null until the view has been measured above zero.</summary>
        public SKImage LastImage { get; private set; }

        public override void Invalidate()
        {
            var info = new SKImageInfo(MeasuredWidth, MeasuredWidth);
            if (info.Width <= 0)
                return;
            using (var surface = SKSurface.Create(info))
            {
                OnPaintSurface(new SKPaintSurfaceEventArgs(surface, info));
                LastImage?.Dispose();
                LastImage = surface.Snapshot();
            }
        }

        protected virtual void OnPaintSurface(SKPaintSurfaceEventArgs e)
        {
        }
    }
}
