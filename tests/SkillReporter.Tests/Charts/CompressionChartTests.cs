using System;
using SkiaSharp;
using Xamarin.Forms;
using Zalrevel.Life.Charts;
using Xunit;

namespace SkillReporter.Tests.Charts
{
    public class CompressionChartTests
    {
        static readonly DateTime Start = new DateTime(2026, 1, 1, 10, 0, 0);

        [Fact]
        public void CompressionPathIsDrawnThroughItsPointsInTheGoodColour()
        {
            // One compression over a 10 s window on a 200 x 100 view, values 0..100 top to bottom:
            // down to 50 at 5 s and back up, so the line runs (0,0) - (100,50) - (200,0).
            var path = new LifeCompressionPath { IsGood = true, IsCompression = true };
            foreach (var (seconds, value) in new[] { (0, 0d), (5, 50d), (10, 0d) })
                path.Add(new LifeCompressionPoint { Position = Start.AddSeconds(seconds), Value = value });
            var window = new FixedCanvasSynchronisationContext();
            window.Set(Start, Start.AddSeconds(10));

            var chart = new LifeChart { ChartStyle = new CompressionsChartStyle(), CanvasSynchronisationContext = window };
            chart.ChartData.Paths.Add(path);
            chart.Layout(new Rectangle(0, 0, 200, 100));
            chart.InvalidateSurface();

            using var bitmap = SKBitmap.FromImage(chart.LastImage);
            var good = SKColor.Parse("#37A851");
            Assert.Equal(good, bitmap.GetPixel(50, 25));
            Assert.Equal(good, bitmap.GetPixel(100, 49));
            Assert.Equal(good, bitmap.GetPixel(150, 25));
            Assert.Equal(SKColor.Empty, bitmap.GetPixel(50, 75));
            Assert.Equal(SKColor.Empty, bitmap.GetPixel(100, 10));
            Assert.Equal(SKColor.Empty, bitmap.GetPixel(150, 75));
        }
    }
}
