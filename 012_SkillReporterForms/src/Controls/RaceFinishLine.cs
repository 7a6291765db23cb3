using SkiaSharp;
using SkiaSharp.Views.Forms;

namespace SkillReporter.Forms.Controls
{
    /// <summary>
    /// The chequered finish line of the race track: two columns of black and white squares down
    /// the whole height.
    /// </summary>
    public class RaceFinishLine : SKCanvasView
    {
        private const int Columns = 2;

        protected override void OnPaintSurface(SKPaintSurfaceEventArgs e)
        {
            base.OnPaintSurface(e);

            var canvas = e.Surface.Canvas;
            canvas.Clear(SKColors.White);
            var size = (float)e.Info.Width / Columns;
            if (size <= 0)
            {
                return;
            }

            using (var paint = new SKPaint { Color = SKColors.Black, Style = SKPaintStyle.Fill })
            {
                for (var row = 0; row * size < e.Info.Height; row++)
                {
                    // Black squares alternate column on every row.
                    var column = row % Columns;
                    canvas.DrawRect(SKRect.Create(column * size, row * size, size, size), paint);
                }
            }
        }
    }
}
