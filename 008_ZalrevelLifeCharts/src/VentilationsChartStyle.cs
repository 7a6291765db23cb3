/*
 * Sets up a chart style that shows only the individual points, hiding areas, path, path points and
 * path line. The bottom line gets a fixed hex color.
 */
using SkiaSharp.Views.Forms;
using Xamarin.Forms;

namespace Zalrevel.Life.Charts
{
    public class VentilationsChartStyle : LifeChartStyle
    {
        public VentilationsChartStyle()
        {
            Initialize();
            BottomLinePaint.Color = Color.FromHex("#519DBD").ToSKColor();
        }

        void Initialize()
        {
            IsPointsVisible = true;
            IsAreasVisible = false;
            IsPathVisible = false;
            IsPathPointsVisible = false;
            IsPathLineVisible = false;
        }
    }
}
