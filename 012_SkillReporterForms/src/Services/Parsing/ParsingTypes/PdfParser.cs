/*
 * Renders one training session as a PDF with SkiaSharp: a summary page of cards, followed, unless
 * skipped, by timeline pages that each plot one time window of pauses, compressions, hand
 * position, ventilations and rates. ParserSession drives the work. It stores the session, paint,
 * canvases and current window in fields, and the private draw methods read those fields instead of
 * taking them as arguments, so they only work inside that call. CalculateTimePerPage must run
 * after the session is stored, and the window moves forward after each timeline page. Because of
 * the shared fields, two calls on one instance must not overlap.
 */
using Zalrevel.Life.Charts.Abstractions;
using Zalrevel.LifeDesign.XamarinQcpr.Components.Common;
using SkillReporter.Core.Converters;
using SkillReporter.Core.Infrastructure.Extensions;
using SkillReporter.Core.Infrastructure.Helpers;
using SkillReporter.Core.Models;
using SkillReporter.Core.Models.Charts;
using SkillReporter.Core.Models.Devices;
using SkillReporter.Core.Models.Enums;
using SkillReporter.Core.Models.Training;
using SkillReporter.Core.Presentation.Localization;
using SkillReporter.Forms.Converters;
using SkillReporter.Forms.Infrastructure.Helpers;
using SkillReporter.Forms.Infrastructure.Skia;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using System;
using System.Collections.Generic;
using System.IO;
using Xamarin.Forms;

namespace SkillReporter.Forms.Services.Parsing.ParsingTypes
{
    public class PdfParser
    {
        /// <summary>
        /// Page size in page units. Every absolute position below is in this space, with the origin
        /// at the top-left and y growing downward as on SkiaSharp canvases. The summary cards are
        /// laid out for this 1123 by 794 box: the 48 left margin plus a 1027-wide full-width card
        /// ends at 1075, which leaves 48 on the right.
        /// </summary>
        private const int PageWidth = 1123;
        private const int PageHeight = 794;
        private const int PaddingTop = 48;
        private const int PaddingLeft = 48;
        /// <summary>
        /// Y of the statistic rows inside each bottom card, shared by all three cards so their rows
        /// line up. PaddingBetweenStatisticData is also used to step statistic x positions left
        /// from a card's centre.
        /// </summary>
        private const int StatisticDataY = 284;
        private const int PaddingBetweenStatisticData = 70;
        /// <summary>
        /// Width of the plot area on timeline pages. Data x positions from MapDateTimeToX are
        /// treated as on the page only between 0 and this width, and every mask line spans it.
        /// Added to TimeLineDataPaddingLeft and the 48 page margin, the plot ends at x 1059 on the
        /// page.
        /// </summary>
        private const int TimeLineDataWidth = 923;
        private const int TimeLineTitlePaddingLeft = 16;
        /// <summary>
        /// Left edge of every timeline plot relative to the card. TimeLineTitlePaddingLeft (16)
        /// places the row labels, so the labels get 72 units before the data begins.
        /// </summary>
        private const int TimeLineDataPaddingLeft = 88;
        /// <summary>
        /// X of the page-number text on every page, to the right of the 678-wide title card.
        /// </summary>
        private const int PageNumberX = 980;
        /// <summary>
        /// Upper bound on the seconds one timeline page covers; CalculateTimePerPage uses it to
        /// split shorter sessions differently.
        /// </summary>
        private const int MaxDurationPerPageBySec = 300;
        private const double MinPauseWidth = 3d;
        private const float StripeWidth = 9f;
        private const float RelativeTextHeight = 0.5f;
        private const float RelativeTextBottomMargin = 0.13f;
        private const float HeightPause = 30f;
        private const float BarCornerRadius = 1f;
        private const float VentilationBarWidth = 3f;
        private const float RelativeStepHeight = 0.4f;

        /// <summary>
        /// Bounds of the time window shown on the current timeline page. CalculateTimePerPage sets
        /// the first window, and ParserSession moves it forward after each page. Every visibility
        /// test and every x mapping in the draw methods uses these two values.
        /// </summary>
        private DateTime startChartTime;
        private DateTime endChartTime;
        /// <summary>
        /// Number of timeline pages. It is a double because it comes from Math.Ceiling on a double,
        /// and one is added to it for the summary page in the 'of N' page count.
        /// </summary>
        private double estimateCountTimelinePages;
        private TraningSessionDataModel mainSession;
        /// <summary>
        /// Shared paint and canvases for the current call. mainPaint is created and disposed inside
        /// ParserSession. Several card methods change its Color, Style and StrokeWidth and leave
        /// them changed, so any step that draws with it should set the properties it needs first.
        /// </summary>
        private SKPaint mainPaint;
        private SKCanvas firstPageCanvas;
        private SKCanvas timelinePageCanvas;
        private double durationPerPageBySec;
        /// <summary>
        /// Drawing helper bound to one canvas. ParserSession rebinds it for each new page, so while
        /// a timeline page is drawn, text and images written through it land on timelinePageCanvas
        /// and not on the first page.
        /// </summary>
        private DrawCommonSkia pageCommonSkia;
        private DrawTimelineSkia timelinePageTimelineSkia;

        /// <summary>
        /// Writes the PDF to stream. The summary page is always drawn; timeline pages follow unless
        /// skipTimeline is set, in which case the page counter is omitted and the title card is
        /// widened. The cards and rows depend on mainSession.Protocol: CPR and HPCPR get
        /// compressions, ventilation and fraction cards; Compressions drops ventilation;
        /// Ventilations shows only the ventilation card; any other protocol value gets only the
        /// title, score and tips cards. firstTip and secondTip may be null.
        /// </summary>
        public void ParserSession(Stream stream, TraningSessionDataModel session, ImprovementTip firstTip, ImprovementTip secondTip, bool skipTimeline = false)
        {
            try
            {
                mainSession = session;
                var title = Resources.ResultsView_Title + " - " + mainSession.Title;

                var metadata = new SKDocumentPdfMetadata
                {
                    Creation = DateTime.Now,
                    Modified = DateTime.Now,
                    Subject = "SkillReporter",
                    Title = title
                };

                // Must come after mainSession is set, because it reads the session's duration and
                // first event time. It fixes the page length, the page count and the first window
                // before any page is drawn.
                CalculateTimePerPage();
                using (var document = SKDocument.CreatePdf(stream, metadata))
                {
                    // The paint is assigned to mainPaint so every helper shares it, and the using
                    // disposes it once all pages are done. The helpers must not be called after
                    // this block.
                    using (var paint = mainPaint = new SKPaint())
                    {
                        // Only Left and Top of this rect are read below, as the anchor at 48,48
                        // for the title and page-number texts.
                        var contentRect = new SKRect(PaddingLeft, PaddingTop, PageWidth, mainPaint.TextSize);

                        using (var canvas = firstPageCanvas = document.BeginPage(PageWidth, PageHeight))
                        {
                            pageCommonSkia = new DrawCommonSkia(firstPageCanvas, mainPaint);

                            if (!skipTimeline)
                            {
                                // The count adds one for this summary page: with three timeline
                                // pages the text reads Page 1 of 4.
                                pageCommonSkia.Text($"Page 1 of {estimateCountTimelinePages + 1}", PageNumberX, contentRect.Top, 18, null, true);
                            }

                            TitleCard(skipTimeline);
                            TotalScoreCard();
                            ImprovementTipsCard(firstTip, secondTip);

                            // Card positions depend on which cards are present. With compressions
                            // and ventilation, the three bottom cards are 329 wide at x 48, 397
                            // and 746. The Compressions protocol widens its two cards to 503 at x
                            // 48 and 572, and the Ventilations protocol gives its single card the
                            // full 1027 width.
                            switch (mainSession.Protocol)
                            {
                                case ResuscitationProtocolType.HPCPR:
                                case ResuscitationProtocolType.CPR:
                                    CompressionsCard();
                                    VentilationCard();
                                    ChestCompressionFractionCard();
                                    break;
                                case ResuscitationProtocolType.Compressions:
                                    CompressionsCard();
                                    ChestCompressionFractionCard();
                                    break;
                                case ResuscitationProtocolType.Ventilations:
                                    VentilationCard();
                                    break;
                            }

                            document.EndPage();
                        }

                        if (!skipTimeline)
                        {
                            // Timeline pages are counted from 1 here, so pageIndex + 1 is the
                            // printed page number and pageIndex - 1 is the zero-based offset
                            // DrawTime uses for its time labels.
                            for (var pageIndex = 1; pageIndex <= estimateCountTimelinePages; pageIndex++)
                            {
                                using (var timelineCanvas = timelinePageCanvas = document.BeginPage(PageWidth, PageHeight))
                                {
                                    var columnTitleY = 60;
                                    // The compression rate row moves down 30 when the
                                    // hand-position row, drawn at y 300 and 30 high, is present.
                                    var compressionRateRowY = session.IsHandPositionAvailable ? 356 : 326;
                                    var timelineCardWidth = 1027;

                                    var timelineCardHeight = 0;
                                    var timelineY = 0;
                                    var ventilationDataY = 0;
                                    var ventilationRateY = 0;
                                    var ventilationY = 0;
                                    var timeRowY = 0;

                                    // Row y positions per protocol, all relative to the card
                                    // origin set by the Translate below. Protocols not listed keep
                                    // every value at zero.
                                    switch (mainSession.Protocol)
                                    {
                                        case ResuscitationProtocolType.HPCPR:
                                        case ResuscitationProtocolType.CPR:
                                            timelineCardHeight = 597;
                                            timeRowY = 530;
                                            ventilationDataY = 389;
                                            ventilationY = 456;
                                            ventilationRateY = 0;
                                            break;
                                        case ResuscitationProtocolType.Compressions:
                                            timelineCardHeight = 455;
                                            timeRowY = 393;
                                            ventilationDataY = 0;
                                            ventilationY = 0;
                                            ventilationRateY = 0;
                                            break;
                                        case ResuscitationProtocolType.Ventilations:
                                            timelineCardHeight = 355;
                                            timeRowY = 293;
                                            ventilationDataY = 60;
                                            ventilationY = 103;
                                            ventilationRateY = 224;
                                            break;
                                    }

                                    // Rebinding makes every helper draw onto this new page. The
                                    // previous helper still points at the canvas of an earlier
                                    // page, which its using block has already disposed.
                                    pageCommonSkia = new DrawCommonSkia(timelinePageCanvas, mainPaint);
                                    pageCommonSkia.Text(title, contentRect.Left, contentRect.Top, 18, null, true, 900);
                                    pageCommonSkia.Text($"Page {pageIndex + 1} of {estimateCountTimelinePages + 1}", PageNumberX, contentRect.Top, 18, null, true);

                                    // Moves the origin to the card's top-left corner at (48, 96)
                                    // for everything drawn afterwards on this page. All row y
                                    // values and the 88 data offset in the helpers are measured
                                    // from here.
                                    timelinePageCanvas.Translate(PaddingLeft, 96);
                                    timelinePageTimelineSkia = new DrawTimelineSkia(timelinePageCanvas, mainPaint);

                                    // The card width of 1027 spans the page between the two 48
                                    // margins; its height comes from the protocol switch above.
                                    pageCommonSkia.Card("timeline.svg", 32, 32, Resources.ResultDetailsView_Timeline, timelineCardWidth, timelineCardHeight);

                                    // DrawInactivity's final Restore pops this saved state, which
                                    // brings the canvas back to the card origin after its unpaired
                                    // data Translate. Keep the two together if the order of rows
                                    // changes.
                                    timelinePageCanvas.Save();
                                    if (mainSession.Protocol != ResuscitationProtocolType.Ventilations)
                                    {
                                        pageCommonSkia.Text(Resources.CompressionOnly, TimeLineTitlePaddingLeft, columnTitleY, 12, null, true);
                                        DrawInactivity();
                                        DrawCompression();
                                        if (session.IsHandPositionAvailable)
                                        {
                                            DrawHandposition();
                                        }
                                        // When the chart data is missing, null paths are passed
                                        // through, and DrawRate then draws only the labels and the
                                        // band.
                                        DrawRate(compressionRateRowY, mainSession.Limits.CompressionRateLimits.UpperLimit, mainSession.Limits.CompressionRateLimits.LowerLimit, mainSession.CompressionRateChartData?.Paths);
                                    }

                                    if (mainSession.Protocol != ResuscitationProtocolType.Compressions)
                                    {
                                        // Ventilation is drawn for every protocol except
                                        // Compressions. Only the Ventilations protocol adds its
                                        // section title and a ventilation-rate row, using the row
                                        // positions set in the switch above.
                                        DrawVentilation(ventilationY);

                                        if (mainSession.Protocol == ResuscitationProtocolType.Ventilations)
                                        {
                                            pageCommonSkia.Text(Resources.VentilationOnly, TimeLineTitlePaddingLeft, ventilationDataY, 12, null, true);
                                            DrawRate(ventilationRateY, mainSession.Limits.VentilationRateLimits.UpperLimit, mainSession.Limits.VentilationRateLimits.LowerLimit, mainSession.VentilationRateChartData?.Paths);
                                        }
                                    }
                                    // DrawTime expects a zero-based page number to compute its
                                    // elapsed-time labels.
                                    DrawTime(pageIndex - 1, timeRowY);
                                    document.EndPage();
                                }

                                // The next window starts exactly where this one ended. Its end is
                                // recomputed from that start plus the page length, through the
                                // same TrimMilliseconds step that CalculateTimePerPage uses.
                                startChartTime = endChartTime;
                                endChartTime = startChartTime.AddSeconds(durationPerPageBySec).TrimMilliseconds();
                            }
                        }

                        // Close completes the PDF output into the stream before the document is
                        // disposed.
                        document.Close();
                    }
                }
            }
            finally
            {
                // Runs even when drawing throws, so the instance does not carry the session or a
                // stale window into the next call. CalculateTimePerPage sets the window afresh
                // anyway.
                mainSession = null;
                startChartTime = DateTime.MinValue;
                endChartTime = DateTime.MinValue;
            }
        }

        /// <summary>
        /// Draws the Pauses row. The label goes at (16, 96) relative to the card. Then, for each
        /// PauseAreaModel overlapping the window, it draws a duration label ending at the pause's
        /// end x and, 20 units lower, a TimelineRect from its start x to its end x, styled by
        /// IsGood. Areas of other types are skipped. With no pause data, only the label is drawn.
        /// </summary>
        private void DrawInactivity()
        {
            timelinePageCanvas.Save();

            timelinePageCanvas.Translate(TimeLineTitlePaddingLeft, 96);
            pageCommonSkia.Text(Resources.ResultDetailsView_Pauses, 0, 0, 14, null, false);

            timelinePageCanvas.Restore();

            if (mainSession.PausesAxisData == null) return;

            // This Translate has no Save of its own. The Restore at the end of the method pops the
            // state ParserSession saved just before calling here.
            timelinePageCanvas.Translate(TimeLineDataPaddingLeft, 84);
            foreach (var area in mainSession.PausesAxisData.Areas)
            {
                if (!(area is PauseAreaModel pauseAreaModel)) continue;
                if (IsPauseVisible(area, startChartTime, endChartTime))
                {
                    var relativeFrom = timelinePageTimelineSkia.MapDateTimeToX(startChartTime, endChartTime, area.From);
                    var relativeTo = timelinePageTimelineSkia.MapDateTimeToX(startChartTime, endChartTime, area.To);

                    DrawPauseDuration(timelinePageCanvas, pauseAreaModel, relativeTo);
                    timelinePageCanvas.Save();
                    // Drops the bar below the label. The label box is 20 high (two thirds of
                    // HeightPause), so the bar starts right under it.
                    timelinePageCanvas.Translate(0, 20);
                    timelinePageTimelineSkia.TimelineRect(pauseAreaModel.IsGood, relativeFrom, relativeTo);
                    timelinePageCanvas.Restore();
                }
            }

            timelinePageCanvas.Restore();
        }

        /// <summary>
        /// Draws a DarkGray box holding the pause length in whole seconds, right-aligned so that
        /// its right edge is at x. The box runs from y 0 to 20 and is 6 wider than the text, which
        /// starts 3 in from the left. Example: a label 30 wide at x 200 gives a box from 164 to
        /// 200, with text from 167 on a baseline at 16.1.
        /// </summary>
        private void DrawPauseDuration(SKCanvas canvas, PauseAreaModel pauseArea, float x)
        {
            var height = HeightPause;

            using (var backgrountPaint = new SKPaint())
            using (var textPaint = new SKPaint())
            using (var cuFoffPaint = new SKPaint())
            {
                textPaint.Color = StyleHelper.GetColor("Neutrals").ToSKColor();
                textPaint.IsAntialias = true;
                textPaint.TextSize = 15;
                textPaint.IsStroke = false;
                textPaint.FakeBoldText = true;
                textPaint.Typeface = SkiaHelper.GetTypefaceByCurrentLocale(isBold: true);

                backgrountPaint.Color = StyleHelper.GetColor("DarkGray").ToSKColor();
                backgrountPaint.Style = SKPaintStyle.Fill;

                // Math.Round with no rounding mode rounds a half to the even neighbour, so 12.5
                // seconds shows as 12 and 13.5 as 14.
                var durationSec = Math.Round(pauseArea.DurationInSec, 0);
                var pauseLabel = $"{durationSec}{Resources.Sec}";
                var pauseLabelWidth = textPaint.MeasureText(pauseLabel);
                var bounds = new SKRect();
                textPaint.MeasureText(pauseLabel, ref bounds);

                var rect = new SKRect(
                    x - pauseLabelWidth - 6,
                    0,
                    x,
                    (float)(height / 3.0 * 2.0)
                );
                canvas.DrawRect(rect, backgrountPaint);
                canvas.DrawText(pauseLabel, x - pauseLabelWidth - 3, (float)(height / 3.0 * 2.0 - 3.9), textPaint);
            }
        }

        /// <summary>
        /// Overlap test between the area and the window, inclusive at both ends. When From is not
        /// after To, it reduces to To &gt;= startTime and From &lt;= endTime. For a 300-second
        /// window, a pause starting 10 seconds before its end and lasting 20 seconds passes here
        /// and passes again for the next window, so it is drawn on both pages.
        /// </summary>
        private bool IsPauseVisible(IAxisArea area, DateTime startTime, DateTime endTime)
        {
            return (area.From >= startTime || area.To >= startTime)
                   && (area.From <= endTime || area.To <= endTime);
        }

        /// <summary>
        /// Draws the compression depth row. The axis labels go at the card's left: zero depth at
        /// the top, then the lower and upper depth limits at 91 and 116 down. Next come the guide
        /// mask and one line per visible CompressionPathModel, green when IsGood and orange
        /// otherwise. The plot is 150 high and starts 139 below the card top.
        /// </summary>
        private void DrawCompression()
        {
            var height = 150;

            timelinePageCanvas.Save();
            timelinePageCanvas.Translate(TimeLineTitlePaddingLeft, 145);

            var upperLimitTitle = GetDepthUnitsValue(0);
            pageCommonSkia.Text(upperLimitTitle, 0, 0, 14, null, false);

            var currentLowerTitle = GetDepthUnitsValue(mainSession.Limits.CompressionLimits.LowerLimit);
            pageCommonSkia.Text(currentLowerTitle, 0, 91, 14, null, false);

            var currentUpperTitle = GetDepthUnitsValue(mainSession.Limits.CompressionLimits.UpperLimit);
            pageCommonSkia.Text(currentUpperTitle, 0, 116, 14, null, false);
            timelinePageCanvas.Restore();

            timelinePageCanvas.Save();
            timelinePageCanvas.Translate(TimeLineDataPaddingLeft, 139);
            DrawCompressionMask(height);

            if (mainSession.CompressionsChartDataToDraw == null)
            {
                timelinePageCanvas.Restore();
                return;
            }

            var pointPathGood = new SKPaint
            {
                Style = SKPaintStyle.Stroke,
                Color = StyleHelper.GetColor("Green").ToSKColor(),
                StrokeWidth = 2,
                StrokeJoin = SKStrokeJoin.Round
            };

            var pointPathBad = new SKPaint
            {
                Style = SKPaintStyle.Stroke,
                Color = StyleHelper.GetColor("Orange").ToSKColor(),
                StrokeWidth = 2,
                StrokeJoin = SKStrokeJoin.Round
            };

            foreach (var chartData in mainSession.CompressionsChartDataToDraw.Paths)
            {
                // Paths with no point inside the window are skipped before any SKPath is built.
                if (IsPathVisible(chartData, startChartTime, endChartTime))
                {
                    if (chartData == null) continue;

                    var skPath = new SKPath();
                    foreach (var point in chartData)
                    {
                        var x = timelinePageTimelineSkia.MapDateTimeToX(startChartTime, endChartTime, point.Value.Position);

                        // Points outside the plot width are dropped, so a path that crosses a page
                        // edge is cut at its last point inside. The first point kept starts the
                        // path with MoveTo.
                        if (x < 0 || x > TimeLineDataWidth) continue;

                        // Maps Value onto the 150-high plot, with 100 at the top and 0 at the
                        // bottom: Value 30 gives (100 - 30) / 100 * 150 = 105. The cast comes
                        // before the division, so the division is in floating point.
                        var y = (float)(100 - point.Value.Value) / 100 * height;
                        if (skPath.PointCount == 0)
                            skPath.MoveTo(x, y);
                        else
                            skPath.LineTo(x, y);
                    }

                    // Only CompressionPathModel paths are drawn. The collected points go through
                    // ChartHelper.CreateSpline, and nothing is drawn when it returns null.
                    if (chartData is CompressionPathModel compressionPathForSlider)
                    {
                        var spline = ChartHelper.CreateSpline(null, skPath?.Points);
                        if (spline != null)
                        {
                            var strokePaintBrush = compressionPathForSlider.IsGood ? pointPathGood : pointPathBad;
                            timelinePageCanvas.DrawPath(spline, strokePaintBrush);
                        }
                    }
                }
            }

            // Both paints are made on each call and released here; the early return above happens
            // before they exist.
            pointPathGood.Dispose();
            pointPathBad.Dispose();
            timelinePageCanvas.Restore();
        }

        /// <summary>
        /// Draws the fixed guides for the compression plot in its translated space: a Gray line at
        /// y 0, DustyGray lines at 70 and 85 percent of height, and 4-wide green bars at x 0 and at
        /// TimeLineDataWidth spanning the band between those two lines.
        /// </summary>
        private void DrawCompressionMask(float height)
        {
            var mask70y = MathHelper.GetAbsoluteValueFromPercentage(0, height, 70);
            var mask85y = MathHelper.GetAbsoluteValueFromPercentage(0, height, 85);

            using (var topLimit = new SKPaint())
            {
                topLimit.Style = SKPaintStyle.Stroke;
                topLimit.Color = StyleHelper.GetColor("Gray").ToSKColor();
                topLimit.StrokeWidth = 1;
                timelinePageCanvas.DrawLine(new SKPoint(0, 0), new SKPoint(TimeLineDataWidth, 0), topLimit);
            }

            using (var bottomLimit = new SKPaint())
            {
                bottomLimit.Style = SKPaintStyle.Stroke;
                bottomLimit.Color = StyleHelper.GetColor("DustyGray").ToSKColor();
                bottomLimit.StrokeWidth = 1;
                timelinePageCanvas.DrawLine(new SKPoint(0, mask70y), new SKPoint(TimeLineDataWidth, mask70y), bottomLimit);
                timelinePageCanvas.DrawLine(new SKPoint(0, mask85y), new SKPoint(TimeLineDataWidth, mask85y), bottomLimit);
            }

            using (var targetLimit = new SKPaint())
            {
                targetLimit.Style = SKPaintStyle.Stroke;
                targetLimit.Color = StyleHelper.GetColor("Green").ToSKColor();
                targetLimit.StrokeWidth = 4;
                timelinePageCanvas.DrawLine(new SKPoint(0, mask70y), new SKPoint(0, mask85y), targetLimit);
                timelinePageCanvas.DrawLine(new SKPoint(TimeLineDataWidth, mask70y), new SKPoint(TimeLineDataWidth, mask85y), targetLimit);
            }
        }

        /// <summary>
        /// Returns true at the first point whose x falls in [0, TimeLineDataWidth); an empty path
        /// returns false. The drawing loops keep points up to and including TimeLineDataWidth, so a
        /// path whose only on-page point sits exactly on the right edge is skipped here.
        /// </summary>
        private bool IsPathVisible(IChartPath path, DateTime startTime, DateTime endTime)
        {
            foreach (var point in path)
            {
                var x = timelinePageTimelineSkia.MapDateTimeToX(startTime, endTime, point.Value.Position);

                if (x >= 0 && x < TimeLineDataWidth)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Draws the hand-position row. The icon at (16, 300) is always drawn, on the same canvas
        /// as the rest of the page. The bars at y 310 follow only when there is hand-position data
        /// and the feedback flag is on. Each overlapping HandPositionAreaModel becomes one
        /// TimelineRect from its From x to its To x, styled by IsGood.
        /// </summary>
        private void DrawHandposition()
        {
            var width = 30;
            var height = 30;

            SkiaHelper.Image(pageCommonSkia.Canvas, "hand_position.svg", TimeLineTitlePaddingLeft, 300, width, height);
            if (mainSession.HandPositionAxisData == null || !mainSession.HasHandPositionFeedbackTurnOn) return;

            timelinePageCanvas.Save();
            timelinePageCanvas.Translate(TimeLineDataPaddingLeft, 310);

            foreach (var area in mainSession.HandPositionAxisData.Areas)
            {
                if (!(area is HandPositionAreaModel handPositionAreaModel)) continue;
                if (IsHandPositionVisible(area, startChartTime, endChartTime))
                {
                    var relativeFrom = timelinePageTimelineSkia.MapDateTimeToX(startChartTime, endChartTime, handPositionAreaModel.From);
                    var relativeTo = timelinePageTimelineSkia.MapDateTimeToX(startChartTime, endChartTime, handPositionAreaModel.To);

                    timelinePageTimelineSkia.TimelineRect(handPositionAreaModel.IsGood, relativeFrom, relativeTo);
                }
            }

            timelinePageCanvas.Restore();
        }

        /// <summary>
        /// Same inclusive overlap test as IsPauseVisible, so an area that spans a page boundary
        /// appears on both pages.
        /// </summary>
        private bool IsHandPositionVisible(IAxisArea area, DateTime startTime, DateTime endTime)
        {
            return (area.From >= startTime || area.To >= startTime)
                   && (area.From <= endTime || area.To <= endTime);
        }

        /// <summary>
        /// Draws the ventilation row at dY. The upper and lower ventilation limits appear at the
        /// left as per-minute labels. The 110-high plot starts 30 above dY and holds one 3-wide bar
        /// per visible VentilationPointModel, with its bottom 2 above the plot bottom. Good points
        /// are solid green; others are orange with red stripes.
        /// </summary>
        private void DrawVentilation(int dY)
        {
            float height = 110;

            timelinePageCanvas.Save();
            timelinePageCanvas.Translate(TimeLineTitlePaddingLeft, dY);

            var maxLimit = $"{mainSession.Limits.VentilationLimits.UpperLimit}/{Resources.ResultsView_Minutes}";
            pageCommonSkia.Text(maxLimit, 0, 0, 14, null, false);

            var minLimit = $"{mainSession.Limits.VentilationLimits.LowerLimit}/{Resources.ResultsView_Minutes}";
            pageCommonSkia.Text(minLimit, 0, 24, 14, null, false);

            timelinePageCanvas.Restore();
            timelinePageCanvas.Save();

            timelinePageCanvas.Translate(TimeLineDataPaddingLeft, dY - 30);

            DrawVentilationMask(timelinePageCanvas, height);

            if (mainSession.VentilationsChartData == null)
            {
                timelinePageCanvas.Restore();
                return;
            }

            foreach (var point in mainSession.VentilationsChartData.Points)
            {
                if (IsVentilationVisible(point, startChartTime, endChartTime))
                {
                    if (point == null) continue;

                    if (point is VentilationPointModel ventilationPointModel)
                    {
                        // The bar is centred on the point's x, with 1.5 on each side and 3 in
                        // total.
                        var relativePoint = timelinePageTimelineSkia.MapDateTimeToX(startChartTime, endChartTime, ventilationPointModel.Position);
                        var relativeFromX = relativePoint - 1.5f;
                        var relativeToX = relativePoint + 1.5f;

                        // The bar top is measured down from the plot top. When Value / 100 works
                        // out to 0.5, the top is 110 - 55 - 2 = 53 and the bottom is 108, a bar 55
                        // high. At 100 or more, the top lies above the plot's top edge.
                        var relativeFromY = (float)(height - (ventilationPointModel.Value / 100 * height)) - 2;
                        var relativeToY = height - 2;

                        var roundRect = new SKRoundRect(new SKRect(relativeFromX, relativeFromY, relativeToX, relativeToY), BarCornerRadius);

                        using (var paintForBackground = new SKPaint())
                        {
                            paintForBackground.Style = SKPaintStyle.Fill;
                            paintForBackground.Color = StyleHelper.GetColor("Neutrals").ToSKColor();
                            // The neutral fill is painted first. For good points, the green rect
                            // has the same bounds and covers it completely.
                            timelinePageCanvas.DrawRoundRect(roundRect, paintForBackground);

                            if (ventilationPointModel.IsGood)
                            {
                                using (var paintForGreenFillSlide = new SKPaint())
                                {
                                    paintForGreenFillSlide.Style = SKPaintStyle.Fill;
                                    paintForGreenFillSlide.Color = StyleHelper.GetColor("Green").ToSKColor();
                                    var roundRectForGreenPart = new SKRoundRect(new SKRect(relativeFromX, relativeFromY, relativeToX, relativeToY), BarCornerRadius);
                                    timelinePageCanvas.DrawRoundRect(roundRectForGreenPart, paintForGreenFillSlide);
                                }
                            }
                            else
                            {
                                using (var paintForOrangeFillSlide = new SKPaint())
                                using (var paintForRedStrokeSlide = new SKPaint())
                                {
                                    paintForOrangeFillSlide.Style = SKPaintStyle.Fill;
                                    paintForOrangeFillSlide.Color = StyleHelper.GetColor("Orange").ToSKColor();

                                    paintForRedStrokeSlide.Style = SKPaintStyle.Stroke;
                                    paintForRedStrokeSlide.Color = StyleHelper.GetColor("Red").ToSKColor();
                                    paintForRedStrokeSlide.StrokeWidth = StripeWidth;

                                    timelinePageCanvas.Save();
                                    var roundRectForOrangePart = new SKRoundRect(new SKRect(relativeFromX, relativeFromY, relativeToX, relativeToY), BarCornerRadius);

                                    // The clip keeps the stripes inside the rounded bar, and the
                                    // Restore below releases it. The lines start 100 above the top
                                    // and step down by 30. Each runs from the right edge to the
                                    // left edge, dropping by the bar width (3), so with
                                    // StripeWidth 9 they show as near-horizontal red bands.
                                    timelinePageCanvas.ClipRoundRect(roundRectForOrangePart, SKClipOperation.Intersect, true);
                                    timelinePageCanvas.DrawRoundRect(roundRectForOrangePart, paintForOrangeFillSlide);

                                    for (var i = relativeFromY - 100; i < relativeToY; i = i + 30)
                                    {
                                        timelinePageCanvas.DrawLine(new SKPoint(relativeToX, i), new SKPoint(relativeFromX, i + (relativeToX - relativeFromX)), paintForRedStrokeSlide);
                                    }

                                    timelinePageCanvas.Restore();
                                }
                            }
                        }
                    }
                }
            }

            timelinePageCanvas.Restore();
        }

        private void DrawVentilationMask(SKCanvas canvas, float height)
        {
            var mask50y = MathHelper.GetAbsoluteValueFromPercentage(0, height, 50);
            var mask25y = MathHelper.GetAbsoluteValueFromPercentage(0, height, 25);

            using (var bottomLimit = new SKPaint())
            {
                bottomLimit.Style = SKPaintStyle.Stroke;
                bottomLimit.Color = StyleHelper.GetColor("DustyGray").ToSKColor();
                bottomLimit.StrokeWidth = 1;
                canvas.DrawLine(new SKPoint(0, mask50y), new SKPoint(TimeLineDataWidth, mask50y), bottomLimit);
                canvas.DrawLine(new SKPoint(0, mask25y), new SKPoint(TimeLineDataWidth, mask25y), bottomLimit);
            }


            using (var targetLimit = new SKPaint())
            {
                targetLimit.Style = SKPaintStyle.Stroke;
                targetLimit.Color = StyleHelper.GetColor("Green").ToSKColor();
                targetLimit.StrokeWidth = 4;
                canvas.DrawLine(new SKPoint(0, mask50y), new SKPoint(0, mask25y), targetLimit);
                canvas.DrawLine(new SKPoint(TimeLineDataWidth, mask50y), new SKPoint(TimeLineDataWidth, mask25y), targetLimit);
            }

            using (var exhaleLimit = new SKPaint())
            {
                exhaleLimit.Style = SKPaintStyle.Stroke;
                exhaleLimit.Color = StyleHelper.GetColor("Cerulean").ToSKColor();
                exhaleLimit.StrokeWidth = 4;
                canvas.DrawLine(new SKPoint(0, height), new SKPoint(TimeLineDataWidth, height), exhaleLimit);
            }
        }

        /// <summary>
        /// Inclusive on both ends, so a point whose Position equals the boundary between two
        /// windows is drawn on both pages.
        /// </summary>
        public bool IsVentilationVisible(IChartPoint area, DateTime startTime, DateTime endTime)
        {
            return area.Position >= startTime && area.Position <= endTime;
        }

        /// <summary>
        /// Draws one rate row at dY. Labels for upperLimit and lowerLimit go at the left. The
        /// 50-high plot starts 16 above dY, an offset that reuses TimeLineTitlePaddingLeft. Then
        /// come the band between 20 and 80 percent of height and the rate paths. Each path is drawn
        /// twice under opposite clips, so one line shows green inside the band and orange outside
        /// it.
        /// </summary>
        private void DrawRate(int dY, int upperLimit, int lowerLimit, IList<IChartPath> paths)
        {
            int height = 50;

            timelinePageCanvas.Save();
            timelinePageCanvas.Translate(TimeLineTitlePaddingLeft, dY);

            var maxLimit = $"{upperLimit}/{Resources.ResultsView_Minutes}";
            pageCommonSkia.Text(maxLimit, 0, 0, 14, null, false);

            var minLimit = $"{lowerLimit}/{Resources.ResultsView_Minutes}";
            pageCommonSkia.Text(minLimit, 0, 24, 14, null, false);

            timelinePageCanvas.Restore();
            timelinePageCanvas.Save();

            timelinePageCanvas.Translate(TimeLineDataPaddingLeft, dY - TimeLineTitlePaddingLeft);

            var absoluteLowerMaskPoint = MathHelper.GetAbsoluteValueFromPercentage(0, height, 80);
            var absoluteUpperMaskPoint = MathHelper.GetAbsoluteValueFromPercentage(0, height, 20);

            DrawRateMask(absoluteLowerMaskPoint, absoluteUpperMaskPoint, height);

            if (paths == null)
            {
                timelinePageCanvas.Restore();
                return;
            }

            var strokePaintGreenBrush = new SKPaint
            {
                Style = SKPaintStyle.Stroke,
                Color = StyleHelper.GetColor("Green").ToSKColor(),
                StrokeWidth = 1,
                IsAntialias = true
            };

            var strokePaintOrangeBrush = new SKPaint
            {
                Style = SKPaintStyle.Stroke,
                Color = StyleHelper.GetColor("Orange").ToSKColor(),
                StrokeWidth = 1,
                IsAntialias = true
            };

            // The clip covers the band plus one unit at the bottom. The Save before it lets the
            // Restore that ends DrawPathLines remove this clip, and the second Save below does the
            // same for the Difference clip. The final Restore in this method then undoes the
            // translation saved at its start.
            var rectForClipForGood = new SKRect(0, absoluteUpperMaskPoint, TimeLineDataWidth, absoluteLowerMaskPoint + 1);
            timelinePageCanvas.Save();
            timelinePageCanvas.ClipRect(rectForClipForGood, SKClipOperation.Intersect, true);

            DrawPathLines(paths, height, strokePaintGreenBrush);

            timelinePageCanvas.Save();

            var rectForClipForBad = new SKRect(0, absoluteUpperMaskPoint, TimeLineDataWidth, absoluteLowerMaskPoint + 1);
            timelinePageCanvas.ClipRect(rectForClipForBad, SKClipOperation.Difference, true);

            DrawPathLines(paths, height, strokePaintOrangeBrush);

            timelinePageCanvas.Restore();
        }

        /// <summary>
        /// Builds and strokes each visible RatePathModel with paint. Value maps onto height with
        /// 100 at the top: Value 60 on the 50-high rate plot gives (100 - 60) / 100 * 50 = 20, and
        /// anything above 100 is pinned to 0. The method ends with a Restore, so every caller must
        /// Save just before calling it.
        /// </summary>
        private void DrawPathLines(IList<IChartPath> paths, int height, SKPaint paint)
        {
            foreach (var chartData in paths)
            {
                var path = new SKPath();
                if (IsPathVisible(chartData, startChartTime, endChartTime))
                {
                    if (chartData == null) continue;
                    foreach (var point in chartData)
                    {
                        var x = timelinePageTimelineSkia.MapDateTimeToX(startChartTime, endChartTime, point.Value.Position);

                        if (x < 0 || x > TimeLineDataWidth) continue;

                        var y = point.Value.Value > 100 ? 0 : (float)(100 - point.Value.Value) / 100 * height;
                        if (path.PointCount == 0)
                            path.MoveTo(x, y);
                        else
                            path.LineTo(x, y);
                    }

                    if (chartData is RatePathModel)
                    {
                        timelinePageCanvas.DrawPath(path, paint);
                    }
                }
            }

            timelinePageCanvas.Restore();
        }

        /// <summary>
        /// Draws two DustyGray lines at the band edges, plus 4-wide green end bars joining them at
        /// x 0 and at TimeLineDataWidth. The band positions arrive already converted to plot units.
        /// </summary>
        private void DrawRateMask(float absoluteLowerMaskPoint, float absoluteUpperMaskPoint, int height)
        {
            using (var bottomLimit = new SKPaint())
            {
                bottomLimit.Style = SKPaintStyle.Stroke;
                bottomLimit.Color = StyleHelper.GetColor("DustyGray").ToSKColor();
                bottomLimit.StrokeWidth = 1;

                timelinePageCanvas.DrawLine(new SKPoint(0, absoluteLowerMaskPoint), new SKPoint(TimeLineDataWidth, absoluteLowerMaskPoint), bottomLimit);
                timelinePageCanvas.DrawLine(new SKPoint(0, absoluteUpperMaskPoint), new SKPoint(TimeLineDataWidth, absoluteUpperMaskPoint), bottomLimit);
            }


            using (var targetLimit = new SKPaint())
            {
                targetLimit.Style = SKPaintStyle.Stroke;
                targetLimit.Color = StyleHelper.GetColor("Green").ToSKColor();
                targetLimit.StrokeWidth = 4;

                timelinePageCanvas.DrawLine(new SKPoint(0, absoluteLowerMaskPoint), new SKPoint(0, absoluteUpperMaskPoint), targetLimit);
                timelinePageCanvas.DrawLine(new SKPoint(TimeLineDataWidth, absoluteLowerMaskPoint), new SKPoint(TimeLineDataWidth, absoluteUpperMaskPoint), targetLimit);
            }
        }

        /// <summary>
        /// Draws the time axis at row y: a tick every 5 seconds and, every 30 seconds, an
        /// elapsed-time label centred on its tick at y 29. Tick length comes from 40 percent of the
        /// 30-unit row height through MathHelper. Labels count from the session start, not the page
        /// start: with 300-second pages, the label 30 seconds into the second page (pageIndex 1) is
        /// 1 * 300 + 30 = 330 seconds, formatted by ToStringDuration.
        /// </summary>
        private void DrawTime(int pageIndex, int y)
        {
            var height = 30;

            timelinePageCanvas.Save();
            timelinePageCanvas.Translate(TimeLineDataPaddingLeft, y);

            // The loop bound is the session's whole VisualDuration rounded to whole seconds, not
            // the page length.
            for (int i = 0; i <= Math.Round(mainSession.VisualDuration.TotalSeconds, 0); i++)
            {
                if (i % 5 == 0)
                {
                    var time = new TimePointModel(startChartTime + TimeSpan.FromSeconds(i));
                    if (i % 30 == 0)
                    {
                        time.IsContainsTitle = true;
                        var totalSeconds = pageIndex * durationPerPageBySec + i;
                        time.Title = TimeSpan.FromSeconds(totalSeconds).ToStringDuration();
                    }

                    var tickX = timelinePageTimelineSkia.MapDateTimeToX(startChartTime, endChartTime, time.Position);

                    using (var paint = new SKPaint())
                    {
                        paint.Style = SKPaintStyle.Stroke;
                        paint.Color = StyleHelper.GetColor("DarkGray").ToSKColor();
                        paint.StrokeWidth = 1;
                        var relateHegight = MathHelper.GetAbsoluteValueFromPercentage(0, height, 40);
                        timelinePageCanvas.DrawLine(new SKPoint(tickX, 0), new SKPoint(tickX, relateHegight), paint);
                    }

                    if (time.IsContainsTitle)
                    {
                        // The label is centred on the tick by half the width mainPaint measures
                        // for it.
                        var titleWidth = mainPaint.MeasureText(time.Title);
                        pageCommonSkia.Text(time.Title, tickX - titleWidth / 2, height - 1, 8, StyleHelper.GetColor("DarkGray"), true);
                    }
                }
            }
        }

        /// <summary>
        /// Title card across the top of the summary page at (48, 20), 34 high. Without timeline
        /// pages there is no page number, so the card takes the full 1027 width. Otherwise it is
        /// 678 wide, matching the score card and leaving the right side for the page number at x
        /// 980.
        /// </summary>
        private void TitleCard(bool skipTimeline)
        {
            int titleY = 20;
            int cardX = 48;
            int cardHeight = 34;
            int cardWidth = skipTimeline ? 1027 : 678;

            firstPageCanvas.Save();
            firstPageCanvas.Translate(cardX, titleY);
            pageCommonSkia.Card(string.Empty, 0, 0, mainSession.Title, cardWidth, cardHeight);
            firstPageCanvas.Restore();
        }

        /// <summary>
        /// Score card at (48, 76), 678 by 278, holding the score circle or circles and then two
        /// rows of detail tags. Each DetailsTag call returns the x where the next tag may start,
        /// and the calls chain on it with a 4-unit gap.
        /// </summary>
        private void TotalScoreCard()
        {
            int mainCardY = 76;
            int mainCardX = 48;
            int mainCardHeight = 278;
            int mainCardWidth = 678;
            int paddingBetween = 4;
            int scoreY = 223;

            firstPageCanvas.Save();
            firstPageCanvas.Translate(mainCardX, mainCardY);
            pageCommonSkia.Card("cup.svg", 32, 32, Resources.ResultDetailsView_Session_Results, mainCardWidth, mainCardHeight);

            var totalScore = (int)mainSession.CurrentScore;
            // HPCPR shows two circles around the card centre (339): the CPR score at x 339 - 172 =
            // 167 and the compression fraction at 339 + 12 = 351. Other protocols show the CPR
            // score alone at x 259, y 59. The last ScoreView argument is the slot that the
            // fraction circle fills with its good threshold.
            if (mainSession.Protocol != ResuscitationProtocolType.HPCPR)
            {
                int leftScoreCircleScoreX = mainCardWidth / 2 - 80;
                int leftScoreCircleY = mainCardHeight / 2 - 80;

                pageCommonSkia.ScoreView(totalScore, Resources.SummaryScoreView_CPR_Score, leftScoreCircleScoreX, leftScoreCircleY, 80);
            }
            else
            {
                int leftScoreCircleScoreX = mainCardWidth / 2 - 160 - 12;
                int leftScoreCircleY = mainCardHeight / 2 - 80;
                pageCommonSkia.ScoreView(totalScore, Resources.SummaryScoreView_CPR_Score, leftScoreCircleScoreX, leftScoreCircleY, 80);

                var chestCompression = mainSession.SessionStatistic.SummaryStatisticChestCompressionFraction.CompressionFractionPercent;

                int rightScoreCircleX = mainCardWidth / 2 + 12;
                int rightScoreCircleY = mainCardHeight / 2 - 80;
                // A BLS compression target counts a fraction of 70 as good instead of 80.
                int ccfGoodScore = mainSession.ChestCompressionTarget == ChestCompressionTargetType.SingleRescuer ? 70 : 80;
                pageCommonSkia.ScoreView(chestCompression, Resources.SummaryScoreView_CCF_Score, rightScoreCircleX, rightScoreCircleY, ccfGoodScore);
            }

            var subtitle = mainSession.Protocol.ToResources();
            // Only the CPR protocol prefixes its subtitle with the CPR type.
            if (mainSession.Protocol == ResuscitationProtocolType.CPR)
            {
                subtitle = mainSession.CprType.ToResources() + " " + mainSession.Protocol.ToResources();
            }

            var scoreTagX = pageCommonSkia.DetailsTag(150, scoreY, "cap.svg", subtitle);
            scoreTagX = pageCommonSkia.DetailsTag(scoreTagX + paddingBetween, scoreY, "clock.svg", mainSession.VisualDuration.ToStringDuration());
            // ToString with a custom pattern uses the current culture, so the month abbreviation
            // follows the device language.
            scoreTagX = pageCommonSkia.DetailsTag(scoreTagX + paddingBetween, scoreY, "calendar.svg", mainSession.CreatedAt.ToString("d. MMM yyyy"));

            // The second row sits 28 below the first (a 4 gap plus 24), at y 251, and starts
            // further right, at x 180.
            var secondRowY = scoreY + paddingBetween + 24;
            scoreTagX = pageCommonSkia.DetailsTag(180, secondRowY, "book.svg", mainSession.Guideline.ToResources());
            scoreTagX = pageCommonSkia.DetailsTag(scoreTagX + paddingBetween, secondRowY, "manikin.svg", mainSession.DeviceInfo.ManikinType);

            firstPageCanvas.Restore();
        }

        /// <summary>
        /// Tips card to the right of the score card at x 746 (48 + 678 + a 20 gap), 329 by 278.
        /// Either tip may be null. The second tip is placed 12 below the height that Hints returned
        /// for the first; if the first tip is null, that height stays 0 and the second tip starts
        /// at y 72.
        /// </summary>
        private void ImprovementTipsCard(ImprovementTip firstTip, ImprovementTip secondTip)
        {
            int mainCardY = 76;
            int mainCardX = 746;
            int mainCardHeight = 278;
            int mainCardWidth = 329;
            int tipsY = 60;

            firstPageCanvas.Save();
            firstPageCanvas.Translate(mainCardX, mainCardY);
            pageCommonSkia.Card("improvement_tips.svg", 32, 32, Resources.ResultDetailsView_Improvement_Tips, mainCardWidth, mainCardHeight);

            var iconConverter = new ImprovementTipsIconConverter();

            var firstTipHeight = 0;
            if (firstTip != null)
            {
                string firstIcon = iconConverter.Convert(firstTip.Type, null, true, null).ToString();
                firstTipHeight = pageCommonSkia.Hints(16, tipsY, firstIcon, firstTip.Title, firstTip.Description, firstTip.IsGood);
            }

            if (secondTip != null)
            {
                string secondIcon = iconConverter.Convert(secondTip.Type, null, true, null).ToString();
                var tipY = tipsY + firstTipHeight + 12;
                pageCommonSkia.Hints(16, tipY, secondIcon, secondTip.Title, secondTip.Description, secondTip.IsGood);
            }

            firstPageCanvas.Restore();
        }

        /// <summary>
        /// Compressions card at (48, 374), 393 high: 503 wide for the Compressions protocol and 329
        /// otherwise, so every centre-based position shifts with it. It shows the total count, a
        /// stack image with a depth indicator, the good-release and good-depth percentages, mean
        /// depth and average rate. A hand-position block is added when hand-position feedback is on
        /// and available.
        /// </summary>
        private void CompressionsCard()
        {
            int mainCardY = 374;
            int mainCardX = 48;
            int mainCardHeight = 393;
            int mainCardWidth = mainSession.Protocol == ResuscitationProtocolType.Compressions ? 503 : 329;

            int activeCircleY = 72;
            int activeCircleWidth = 96;
            int activeCircleHeight = 179;
            // Centres the 96-wide image, at x 116 on a 329 card and x 203 on a 503 card. rightX
            // puts the side labels 10 past its right edge, at 222 on the narrow card.
            int activeCircleX = mainCardWidth / 2 - activeCircleWidth / 2;

            int activeTextY = 95;
            int descriptionY = 222;

            int rightX = (mainCardWidth / 2 + activeCircleWidth / 2) + 10;
            int tagWidth = 64;
            int paddingTagBetween = PaddingBetweenStatisticData;

            int separatorY = 45;
            int paddingForStatistic = 45;
            int tagAdvancedX = 33;
            int tagExtremeX = 15;
            int tagY = 19;

            // The score tag x is 48 in from the card's right edge, for example 281 on a 329 card.
            int tagGreatX = mainCardWidth - tagAdvancedX - tagExtremeX;
            float indicatorWidth = 57;
            float indicatorHeight = 7;
            float indicatorLeft = activeCircleX + activeCircleWidth / 2 - indicatorWidth / 2;
            int compressionNumberY = 65;
            int totalCompressionTextY = 95;
            int totalCompressionX = 115;

            // Card

            firstPageCanvas.Save();
            firstPageCanvas.Translate(mainCardX, mainCardY);
            pageCommonSkia.Card("heart.svg", 32, 32, Resources.Compressions, mainCardWidth, mainCardHeight);

            // Circles

            var totalCompressions = mainSession.CprData?.GeneralCompressionStatistics?.TotalNumberOfCompressions.ToString() ?? string.Empty;
            pageCommonSkia.Text(totalCompressions, totalCompressionTextY, compressionNumberY, 14, null, true);

            // The label offset grows 5 units per digit. If there are no compression statistics,
            // totalCompressions is empty and the offset is zero.
            var totalCompresionCount = totalCompressions.Length * 5;
            pageCommonSkia.Text(Resources.ResultDetailsView_Total_Compressions, totalCompressionX + totalCompresionCount, compressionNumberY, 14, null, false);

            SkiaHelper.Image(pageCommonSkia.Canvas, "inactive_stack.svg", activeCircleX, activeCircleY, activeCircleHeight, activeCircleWidth);
            // The white indicator has two placements. When mean depth exceeds the upper depth
            // limit, it is pinned at y 167 (179 - 7 - 5). Otherwise, when the rate is above
            // MinimumValueForGoodRelease, it moves down from y 72 in proportion to mean depth over
            // the lower limit: a mean depth equal to the lower limit gives 72 + 179 * 0.46 = about
            // 154.3. If neither holds, including with null rate limits (a lifted comparison with
            // null is false), no indicator is drawn.
            if (mainSession.SessionStatistic.SummaryStatisticCompression.CompressionLimits.UpperLimit < mainSession.SessionStatistic.SummaryStatisticCompression.CompressionMeanDepth)
            {
                var curentHeight = activeCircleHeight - indicatorHeight - 5;

                var rect = SKRect.Create(indicatorLeft, curentHeight, indicatorWidth, indicatorHeight);
                mainPaint.Color = Xamarin.Forms.Color.White.ToSKColor();
                firstPageCanvas.DrawRect(rect, mainPaint);
            }
            else if (mainSession.SessionStatistic.SummaryStatisticCompression.CompressionRate > mainSession.SessionStatistic.SummaryStatisticCompression.CompressionRateLimits?.MinimumValueForGoodRelease)
            {
                var depthValue = (activeCircleHeight * 0.46f) * ((float)mainSession.SessionStatistic.SummaryStatisticCompression.CompressionMeanDepth / mainSession.SessionStatistic.SummaryStatisticCompression.CompressionLimits.LowerLimit);
                var curentHeight = activeCircleY + depthValue;

                var rect = SKRect.Create(indicatorLeft, curentHeight, indicatorWidth, indicatorHeight);
                mainPaint.Color = Xamarin.Forms.Color.White.ToSKColor();
                firstPageCanvas.DrawRect(rect, mainPaint);
            }

            // Tags
            pageCommonSkia.ScoreTag(tagGreatX, tagY, mainSession.Score.CompressionScore);

            // Statistic

            var goodReleaseText = $"{mainSession.SessionStatistic?.SummaryStatisticCompression?.CompressionGoodReleasePercent}%";

            SKRect bounds = new SKRect();
            // The text is centred on the card by subtracting the measured bounds' MidX from the
            // card centre. bounds is reused, and each MeasureText call overwrites it.
            mainPaint.MeasureText(goodReleaseText, ref bounds);

            var textHorizontalCenter = (mainCardWidth / 2) - bounds.MidX;
            pageCommonSkia.Text(goodReleaseText, textHorizontalCenter, activeTextY, 12, Xamarin.Forms.Color.White, true);
            pageCommonSkia.Text(Resources.CompressionSummaryStatistic_Good_Release, rightX, activeTextY, 12, Xamarin.Forms.Color.Black, true);

            var goodDepth = $"{mainSession.SessionStatistic?.SummaryStatisticCompression?.CompressionGoodDepthPercent}%";
            mainPaint.MeasureText(goodDepth, ref bounds);
            textHorizontalCenter = (mainCardWidth / 2) - bounds.MidX;
            pageCommonSkia.Text(goodDepth, textHorizontalCenter, descriptionY, 12, Xamarin.Forms.Color.White, true);
            pageCommonSkia.Text(Resources.CompressionSummaryStatistic_Good_Depth, rightX, descriptionY, 12, null, true);

            var meanDepth = GetDepthUnitsValue(mainSession.SessionStatistic?.SummaryStatisticCompression?.CompressionMeanDepth ?? 0);
            pageCommonSkia.Text(meanDepth, 60, activeTextY + 50, 20, null, true, activeCircleX, SKTextAlign.Center);
            pageCommonSkia.Text(Resources.CompressionSummaryStatistic_Mean_Depth, 60, activeTextY + 50 + 23, 12, null, true, activeCircleX + 10, SKTextAlign.Center);

            // Icon Legend Text
            var statisticRateIcon = string.Empty;
            // Icon choice: slow for 0 <= rate < lower, on target for lower <= rate < upper, fast
            // for upper <= rate <= upper + lower, inactive otherwise. With limits of 100 and 120,
            // a rate of 90 is slow, 110 is on target, 130 and 220 are fast, and 221 is inactive.
            // Null limits make every lifted comparison false, so the icon is inactive.
            var ratePerMinute = mainSession.SessionStatistic?.SummaryStatisticCompression?.CompressionRate ?? 0;
            var limits = mainSession.SessionStatistic?.SummaryStatisticCompression?.CompressionRateLimits;
            if (ratePerMinute >= 0 && ratePerMinute < limits?.LowerLimit)
            {
                statisticRateIcon = "average_rate_slow.svg";
            }
            else if (ratePerMinute >= limits?.LowerLimit && ratePerMinute < limits?.UpperLimit)
            {
                statisticRateIcon = "average_rate_on_target.svg";
            }
            else if (ratePerMinute >= limits?.UpperLimit && ratePerMinute <= limits?.UpperLimit + limits?.LowerLimit)
            {
                statisticRateIcon = "average_rate_fast.svg";
            }
            else
            {
                statisticRateIcon = "average_rate_inactive.svg";
            }

            // On a 329 card this is 164 - 140 = 24.
            var compressionTitleX = mainCardWidth / 2 - PaddingBetweenStatisticData - paddingTagBetween;
            pageCommonSkia.StatisticIconTitle(compressionTitleX,
                StatisticDataY, tagWidth,
                paddingTagBetween, statisticRateIcon, Resources.CompressionRateStatistic_Average_Rate,
                $"{mainSession.SessionStatistic?.SummaryStatisticCompression?.CompressionRate}/{Resources.ResultsView_Minutes}",
                true, null, $"{mainSession.SessionStatistic?.SummaryStatisticCompression?.AdequateCompressionRatePercentage}%");

            // The hand-position block needs both flags. Otherwise the card's saved canvas state is
            // restored and the method ends here.
            if (!mainSession.HasHandPositionFeedbackTurnOn || !mainSession.IsHandPositionAvailable)
            {
                firstPageCanvas.Restore();
                return;
            }

            var handPositionIcon = "hand_position.svg";

            var handPositionScore = mainSession.SessionStatistic?.SummaryStatisticCompression?.HandPositionGoodPercent ?? 0;
            var handPositonText = Resources.ResultDetailsView_Correct_Hand_Position;
            var handPositonIsGood = true;
            var percentage = $"{mainSession.SessionStatistic?.SummaryStatisticCompression?.HandPositionGoodPercent}%";

            // Thresholds on HandPositionGoodPercent: up to 49 is critical, above 49 and under 74
            // is bad, and 74 or more is good. A null statistic counts as 0 and picks the critical
            // icon, while the printed text is just '%'.
            if (handPositionScore <= 49)
            {
                handPositionIcon = "hand_position_critical_icon.svg";
            }
            else if (handPositionScore > 49 && handPositionScore < 74)
            {
                handPositionIcon = "hand_position_bad_icon.svg";
            }
            else if (handPositionScore >= 74)
            {
                handPositionIcon = "hand_position_good_icon.svg";
            }

            // The hand-position block starts 35 right of the card centre, at 199 on a 329 card.
            var handPositionNumberX = mainCardWidth / 2 + 35;
            pageCommonSkia.StatisticIconTitle(handPositionNumberX, StatisticDataY,
                separatorY,
                paddingForStatistic, handPositionIcon, handPositonText,
                percentage,
                handPositonIsGood);

            firstPageCanvas.Restore();
        }

        /// <summary>
        /// Ventilation card at y 374, 393 high: full width 1027 at x 48 for the Ventilations
        /// protocol, or else 329 wide at x 397 between the compressions and fraction cards. It
        /// shows the ventilation count with any pre-ventilation count, the volume chart from
        /// DrawVentilationData, and a cycle or rate statistic. Average volume is added when hand
        /// position is available.
        /// </summary>
        private void VentilationCard()
        {
            int mainCardY = 374;
            int mainCardX = mainSession.Protocol == ResuscitationProtocolType.Ventilations ? 48 : 397;
            int mainCardHeight = 393;
            int mainCardWidth = mainSession.Protocol == ResuscitationProtocolType.Ventilations ? 1027 : 329;

            int rightX = mainCardWidth / 2 + 35;
            int tagWidth = 64;
            int paddingTagBetween = PaddingBetweenStatisticData;

            int separatorY = 46;
            int paddingForStatistic = 52;

            int compressionNumberY = 65;
            int totalCompressionTextY = 95;
            // Rough width of the total-ventilations label at 6 units per character, used only to
            // place the pre-ventilation count after it.
            int totalPreCompressionWidth = Resources.ResultDetailsView_Total_Ventilations.Length * 6;
            int totalCompressionX = 115;

            int tagAdvancedX = 33;
            int tagExtremeX = 15;
            int tagY = 19;
            int tagGreatX = mainCardWidth - tagAdvancedX - tagExtremeX;

            // Card
            firstPageCanvas.Save();
            firstPageCanvas.Translate(mainCardX, mainCardY);
            pageCommonSkia.Card("lungs.svg", 32, 32, Resources.Ventilation, mainCardWidth, mainCardHeight);

            // Circles
            pageCommonSkia.Text(mainSession.CprData?.GeneralVentilationStatistics?.NumberOfVentilations.ToString() ?? string.Empty, totalCompressionTextY, compressionNumberY, 14, null, true);

            // Here the offset is the digit count itself, one unit per digit, unlike the five per
            // digit in CompressionsCard; with no statistics it is 0.
            var totalCompresionCount = mainSession.CprData?.GeneralVentilationStatistics?.NumberOfVentilations.ToString().Length ?? 0;
            pageCommonSkia.Text(Resources.ResultDetailsView_Total_Ventilations, totalCompressionX + totalCompresionCount, compressionNumberY, 14, null, false);

            if (mainSession.SessionStatistic?.SummaryStatisticVentilation.PreVentilationCount > 0)
            {
                // The text x is 115 + digits + label width + digits: for 12 ventilations and an
                // 18-character label, 115 + 2 + 108 + 2 = 227. The pre-ventilation count is shown
                // only when it is above zero; a null SessionStatistic makes the lifted comparison
                // false and hides it.
                pageCommonSkia.Text($"({mainSession.SessionStatistic?.SummaryStatisticVentilation.PreVentilationCount}/5)",
                    totalCompressionX + totalCompresionCount + totalPreCompressionWidth + totalCompresionCount,
                    compressionNumberY, 14, null, true);
            }

            // Tags
            pageCommonSkia.ScoreTag(tagGreatX, tagY, mainSession.Score.VentilationScore);

            // Statistic
            var maxVenlimit = mainSession.DeviceInfo.DeviceFirmwareType == DeviceFirmwareType.Resusci ? $"{mainSession.Limits.VentilationLimits.UpperLimit} {Resources.Ml}" : Resources.High;
            var minVentlimit = mainSession.DeviceInfo.DeviceFirmwareType == DeviceFirmwareType.Resusci ? $"{mainSession.Limits.VentilationLimits.LowerLimit} {Resources.Ml}" : Resources.Good;

            // maxVenlimit and minVentlimit are numeric ml limits only for Resusci firmware; other
            // firmware types show the High and Good words. Missing low, good and high counts
            // default to 0.
            DrawVentilationData(firstPageCanvas, maxVenlimit, minVentlimit, mainSession.SessionStatistic?.SummaryStatisticVentilation?.VentilationLowCount ?? 0, mainSession.SessionStatistic?.SummaryStatisticVentilation?.VentilationGoodCount ?? 0, mainSession.SessionStatistic?.SummaryStatisticVentilation?.VentilationHighCount ?? 0, mainCardWidth);

            // With a 329 card this is 24; with the full 1027 card it is 513 - 140 = 373.
            var leftX = mainCardWidth / 2 - PaddingBetweenStatisticData - paddingTagBetween;

            // Only plain CPR shows the compressions-to-ventilations cycle ratio. HPCPR and
            // Ventilations fall through to the ventilation rate, using the same icon thresholds as
            // the compression rate in CompressionsCard.
            if (mainSession.Protocol == ResuscitationProtocolType.CPR)
            {
                pageCommonSkia.StatisticIconTitle(leftX, StatisticDataY,
                    separatorY, paddingForStatistic, "average_cycle.svg", Resources.ResultDetailsView_Average_Cycle,
                    $"{mainSession.SessionStatistic?.SummaryStatisticCompression?.AverageNumberOfCompressionsPerCycle} : {mainSession.SessionStatistic?.SummaryStatisticVentilation?.AverageNumberOfVentilationsPerCycle}",
                    true);
            }
            else
            {
                var statisticRateIcon = string.Empty;
                var ratePerMinute = mainSession.SessionStatistic?.SummaryStatisticVentilation?.VentilationRate ?? 0;
                var limits = mainSession.SessionStatistic?.SummaryStatisticVentilation?.VentilationRateLimits;
                if (ratePerMinute >= 0 && ratePerMinute < limits?.LowerLimit)
                {
                    statisticRateIcon = "average_rate_slow.svg";
                }
                else if (ratePerMinute >= limits?.LowerLimit && ratePerMinute < limits?.UpperLimit)
                {
                    statisticRateIcon = "average_rate_on_target.svg";
                }
                else if (ratePerMinute >= limits?.UpperLimit && ratePerMinute <= limits?.UpperLimit + limits?.LowerLimit)
                {
                    statisticRateIcon = "average_rate_fast.svg";
                }
                else
                {
                    statisticRateIcon = "average_rate_inactive.svg";
                }

                pageCommonSkia.StatisticIconTitle(leftX,
                    StatisticDataY, tagWidth,
                    paddingTagBetween, statisticRateIcon, Resources.CompressionRateStatistic_Average_Rate, $"{mainSession.SessionStatistic?.SummaryStatisticVentilation?.VentilationRate}/{Resources.ResultsView_Minutes}",
                    true);
            }

            // The average-volume block is drawn only when the session reports hand position as
            // available.
            if (!mainSession.IsHandPositionAvailable)
            {
                firstPageCanvas.Restore();
                return;
            }

            var ventilationText = $"{mainSession.SessionStatistic?.SummaryStatisticVentilation?.AverageVentilationVolume} {Resources.Ml}";
            var ventilationIsGood = true;
            var ventilationIcon = "lungs_green.svg";
            pageCommonSkia.StatisticIconTitle(rightX, StatisticDataY, separatorY, paddingForStatistic, ventilationIcon, Resources.ResultDetailsView_Average_Volume, ventilationText, ventilationIsGood);

            firstPageCanvas.Restore();
        }

        /// <summary>
        /// Fraction card at y 374, 393 high: 503 wide at x 572 for the Compressions protocol, or
        /// else 329 wide at x 746. It draws three time bars (session, compression and pause time),
        /// then the compression fraction and longest pause statistics. Missing durations default to
        /// TimeSpan.Zero.
        /// </summary>
        private void ChestCompressionFractionCard()
        {
            int mainCardY = 374;
            int mainCardX = mainSession.Protocol == ResuscitationProtocolType.Compressions ? 572 : 746;
            int mainCardHeight = 393;
            int mainCardWidth = mainSession.Protocol == ResuscitationProtocolType.Compressions ? 503 : 329;

            int separatorY = 45;
            int paddingForStatistic = 50;
            int pauseSeparatorY = 41;
            int pausePadding = 41;

            int tagAdvancedX = 33;
            int tagExtremeX = 15;
            int tagY = 19;
            int tagGreatX = mainCardWidth - tagAdvancedX - tagExtremeX;

            // Card
            firstPageCanvas.Save();
            firstPageCanvas.Translate(mainCardX, mainCardY);
            pageCommonSkia.Card("heart_chest_compression.svg", 32, 32, Resources.ResultDetailsView_Chest_Compression_Fraction, mainCardWidth, mainCardHeight);

            // Circles
            pageCommonSkia.ScoreTag(tagGreatX, tagY, mainSession.SessionStatistic?.SummaryStatisticCompression?.CompressionPercent ?? 0);
            var sessionDuration = mainSession.SessionStatistic?.SummaryStatisticChestCompressionFraction?.ManikinSessionDuration ?? TimeSpan.Zero;
            var compressionDuratoin = mainSession.SessionStatistic?.SummaryStatisticChestCompressionFraction?.CompressionDuration ?? TimeSpan.Zero;
            var pauseDuration = mainSession.SessionStatistic?.SummaryStatisticChestCompressionFraction?.PauseDuration ?? TimeSpan.Zero;

            // Compression share of the session in percent: 90 s of 120 s gives 75, with a pause
            // bar of 25. When compression time is not below session time, the pause bar falls back
            // to 3 percent. A zero session duration gives NaN or infinity here; both fail the <=
            // 100 check in DrawTimeProgress, so the compression bar is drawn at full width and the
            // pause bar takes the 3 percent fallback.
            var sessionTimePercents = compressionDuratoin.TotalSeconds * 100 / sessionDuration.TotalSeconds;
            var pauseTimePercents = 100 - sessionTimePercents > 0 ? 100 - sessionTimePercents : 3;

            DrawTimeProgress(firstPageCanvas, 62, Resources.ResultDetailsView_Session_Time, sessionDuration, 100);
            DrawTimeProgress(firstPageCanvas, 126, Resources.ResultDetailsView_Compression_Time, compressionDuratoin, sessionTimePercents);
            DrawTimeProgress(firstPageCanvas, 190, Resources.ResultDetailsView_Pause_Time, pauseDuration, pauseTimePercents);

            // Statistic
            var statisticLeftX = mainCardWidth / 2 - PaddingBetweenStatisticData - paddingForStatistic;
            // The fraction statistic sits 70 + 50 = 120 left of the centre, at x 44 on a 329 card.
            pageCommonSkia.StatisticIconTitle(statisticLeftX,
                StatisticDataY,
                separatorY,
                paddingForStatistic,
                "heart_chest_compression_green.svg",
                Resources.ResultDetailsView_Compression_Fraction,
                $"{mainSession.SessionStatistic?.SummaryStatisticChestCompressionFraction?.CompressionFractionPercent}%",
                true,
                StyleHelper.GetColor("Green"));

            var statisticRightX = mainCardWidth / 2 + 35;
            // LongestPauseDuration is formatted as mm:ss, the minutes and seconds components only,
            // so a pause of 1 h 5 min 30 s shows as 05:30.
            pageCommonSkia.StatisticIconTitle(statisticRightX,
                StatisticDataY,
                pauseSeparatorY,
                pausePadding,
                "pause_time.svg",
                Resources.ResultDetailsView_Longest_Pause,
                mainSession.SessionStatistic?.SummaryStatisticChestCompressionFraction?.LongestPauseDuration.ToString("mm\\:ss"),
                true,
                StyleHelper.GetColor("Green"));

            firstPageCanvas.Restore();
        }

        /// <summary>
        /// Draws one labelled bar in the current card. The title goes at (15, y). The bar starts
        /// below it, at y plus the title's measured height, and is 21 high with corner radius 5.
        /// The duration text sits 10 past the bar's end. The bar's full width is 421 on the wide
        /// card and 247 on the narrow one.
        /// </summary>
        private void DrawTimeProgress(SKCanvas canvas, float y, string title, TimeSpan time, double progress)
        {
            var left = 15;
            var top = 21;
            var width = mainSession.Protocol == ResuscitationProtocolType.Compressions ? 421 : 247;
            var paddingForProgress = 10;
            var paddingForTimeText = 15;

            SKRect bounds = new SKRect();
            mainPaint.MeasureText(title, ref bounds);

            pageCommonSkia.Text(title, left, y, 14, null, false);

            var currentWidth = width;

            // progress is truncated to an int before scaling, and the product uses integer
            // division: 75.9 percent of 247 gives 247 * 75 / 100 = 185. A value above 100, or NaN,
            // keeps the full width.
            if (progress <= 100)
            {
                currentWidth = width * (int)progress / 100;
            }

            // Sets the shared paint's colour, which stays DarkPrimary after this method returns.
            mainPaint.Color = StyleHelper.GetColor("DarkPrimary").ToSKColor();
            var currentY = y + bounds.Height;

            var rect = SKRect.Create(left, currentY, currentWidth, top);

            canvas.DrawRoundRect(rect, 5, 5, mainPaint);

            var textTime = time.ToStringDuration();
            var currentX = left + currentWidth + paddingForProgress;
            var currentY2 = currentY + paddingForTimeText;
            pageCommonSkia.Text(textTime, currentX, currentY2, 14, null, false);
        }

        /// <summary>
        /// Draws the volume chart in a 299-wide block centred on the card, 62 below its top. It has
        /// two DustyGray limit lines at y 30 and 60 with green end bars and limit texts, a Cerulean
        /// baseline at 150, and three columns on that baseline for low, good and high volume, with
        /// counts and titles below. Column heights are fixed at 45, 100 and 140 and do not depend
        /// on the counts, which appear only as text.
        /// </summary>
        private void DrawVentilationData(SKCanvas canvas, string maxLimit, string minLimit, int lowVolume, int goodVolume, int highVolume, int cardWidth)
        {
            var paddingVentilationAllSpacing = 299;

            // Centres the block: on a 329 card it starts at 164 - 149 = 15, and on the 1027 card
            // at 513 - 149 = 364.
            int paddingCanvasX = cardWidth / 2 - paddingVentilationAllSpacing / 2;
            int paddingCanvasY = 62;

            var averageLineY = 30;
            var maxLineY = 30;
            var compLineWidth = 4;
            var compLineHeight = 5;

            var ventilatoinGoodLineWidth = 4;

            var baselineY = 150;
            var columnWidth = 25;
            var gutterLineLengthWidth = 45;
            var gutterTextWidth = 100;

            var gutterSlidingWidth = 140;
            var gutterSlidingTextWidth = 50;
            
            var gutterSlidingColumnHeigh = 25;
            var gutterColumnTextPadding = 25;
            var gutterItenSlidingColumnPaddingBetween = 2;

            var strokeDahsWidthLine = 4;
            var strokeDahsWidthLineGenerate = 3;

            canvas.Save();
            canvas.Translate(paddingCanvasX, paddingCanvasY);

            mainPaint.Color = StyleHelper.GetColor("DustyGray").ToSKColor();
            var rect = SKRect.Create(0, averageLineY, paddingVentilationAllSpacing, 1);
            canvas.DrawRect(rect, mainPaint);

            mainPaint.Color = StyleHelper.GetColor("DustyGray").ToSKColor();
            var maxLineYWithShift = averageLineY + maxLineY;
            rect = SKRect.Create(0, maxLineYWithShift, paddingVentilationAllSpacing, 1);
            canvas.DrawRect(rect, mainPaint);

            mainPaint.Color = StyleHelper.GetColor("Green").ToSKColor();
            rect = SKRect.Create(0, averageLineY, compLineWidth, maxLineY);
            canvas.DrawRect(rect, mainPaint);

            mainPaint.Color = StyleHelper.GetColor("Green").ToSKColor();
            var rectLineWidthExcluding = paddingVentilationAllSpacing - compLineWidth;
            rect = SKRect.Create(rectLineWidthExcluding, averageLineY, compLineWidth, maxLineY);
            canvas.DrawRect(rect, mainPaint);

            SKRect sKRectBounds;
            sKRectBounds = new SKRect();
            mainPaint.MeasureText(maxLimit, ref sKRectBounds);
            // Each limit text is lifted by half its measured height against its line.
            maxLineYWithShift = averageLineY - (int)sKRectBounds.Height / 2;
            pageCommonSkia.Text(maxLimit, compLineHeight, maxLineYWithShift, 10, null, false);

            mainPaint.MeasureText(minLimit, ref sKRectBounds);
            maxLineYWithShift = averageLineY + maxLineY - (int)sKRectBounds.Height / 2;
            pageCommonSkia.Text(minLimit, compLineHeight, maxLineYWithShift, 10, null, false);

            mainPaint.Color = StyleHelper.GetColor("Cerulean").ToSKColor();
            rect = SKRect.Create(0, baselineY, paddingVentilationAllSpacing, ventilatoinGoodLineWidth);
            canvas.DrawRect(rect, mainPaint);
            canvas.Save();

            // The low column and its texts are orange and black when the session reports hand
            // position as available, and Light2Gray otherwise.
            SKColor lowVolumeColumnColor = mainSession.IsHandPositionAvailable ? StyleHelper.GetColor("Orange").ToSKColor() : StyleHelper.GetColor("Light2Gray").ToSKColor();
            mainPaint.Color = lowVolumeColumnColor;
            mainPaint.StrokeWidth = strokeDahsWidthLine;
            mainPaint.Style = SKPaintStyle.Stroke;
            var mainColumnLeftX = gutterSlidingTextWidth;
            var mainColumnLeftY = baselineY - gutterLineLengthWidth;
            var mainColumnLeftWidth = columnWidth;
            var mainColumnLeftHeight = gutterLineLengthWidth;

            rect = SKRect.Create(mainColumnLeftX, mainColumnLeftY, mainColumnLeftWidth, mainColumnLeftHeight);
            // Left column at x 50, 45 high. It is clipped to its rounded rect, outlined with a
            // 4-wide stroke, then hatched with 45-degree lines every 10 units, which the clip
            // trims to the column. The Save above and the Restore after the loop remove the clip
            // before the middle column is drawn.
            var roundRectForOrangeMaskPartLeftColumn = new SKRoundRect(rect, gutterItenSlidingColumnPaddingBetween);
            canvas.ClipRoundRect(roundRectForOrangeMaskPartLeftColumn, SKClipOperation.Intersect, true);
            canvas.DrawRoundRect(roundRectForOrangeMaskPartLeftColumn, mainPaint);

            mainPaint.StrokeWidth = strokeDahsWidthLineGenerate;
            var topLeftColumParnPoint = mainColumnLeftX;

            for (var i = topLeftColumParnPoint; i < columnWidth + gutterTextWidth; i += 10)
            {
                canvas.DrawLine(new SKPoint(i, mainColumnLeftY), new SKPoint((i - gutterLineLengthWidth), mainColumnLeftY + gutterLineLengthWidth), mainPaint);
            }

            canvas.Restore();
            mainPaint.Style = SKPaintStyle.Fill;
            mainPaint.Color = StyleHelper.GetColor("Green").ToSKColor();
            // The middle column is centred at 299 / 2 - 25 / 2 = 149 - 12 = 137 in integer
            // arithmetic; it is 100 high and filled solid green.
            var mainColumnMiddleX = paddingVentilationAllSpacing / 2 - columnWidth / 2;
            var mainColumnMiddleY = baselineY - gutterTextWidth;
            var mainColumnMiddleWidth = columnWidth;
            var mainColumnMiddleHeight = gutterTextWidth;
            rect = SKRect.Create(mainColumnMiddleX, mainColumnMiddleY, mainColumnMiddleWidth, mainColumnMiddleHeight);
            canvas.DrawRoundRect(rect, new SKSize(gutterItenSlidingColumnPaddingBetween, gutterItenSlidingColumnPaddingBetween), mainPaint);

            canvas.Save();
            mainPaint.Color = StyleHelper.GetColor("Orange").ToSKColor();
            mainPaint.StrokeWidth = strokeDahsWidthLine;
            mainPaint.Style = SKPaintStyle.Stroke;

            var mainColumnRightX = paddingVentilationAllSpacing - gutterSlidingTextWidth - columnWidth;
            var mainColumnRightY = baselineY - gutterSlidingWidth;
            var mainColumnRightWidth = columnWidth;
            var mainColumnRightHeight = gutterSlidingWidth;
            rect = SKRect.Create(mainColumnRightX, mainColumnRightY, mainColumnRightWidth, mainColumnRightHeight);
            var roundRectForOrangeMaskPart = new SKRoundRect(rect, gutterItenSlidingColumnPaddingBetween);
            canvas.ClipRoundRect(roundRectForOrangeMaskPart, SKClipOperation.Intersect, true);
            canvas.DrawRoundRect(roundRectForOrangeMaskPart, mainPaint);
            mainPaint.StrokeWidth = strokeDahsWidthLineGenerate;
            var topRightColumPoint = mainColumnRightX;

            for (var i = topRightColumPoint; i < columnWidth + gutterSlidingWidth * 4; i += 10)
            {
                canvas.DrawLine(new SKPoint(i, mainColumnRightY), new SKPoint(i - gutterSlidingWidth, mainColumnRightY + gutterSlidingWidth), mainPaint);
            }

            canvas.Restore();
            mainPaint.Style = SKPaintStyle.Fill;

            // Counts go at y 175 and titles at y 200, each centred on its column using half the
            // width mainPaint measures, truncated to an int.
            var middleItemMarginTop = baselineY + gutterColumnTextPadding;

            var lowVolumeColorText = mainSession.IsHandPositionAvailable ? Xamarin.Forms.Color.Black : StyleHelper.GetColor("Light2Gray");
            mainPaint.MeasureText(lowVolume.ToString(), ref sKRectBounds);
            var lowVolumeColumnX = mainColumnLeftX + columnWidth / 2 - (int)sKRectBounds.Width / 2;
            pageCommonSkia.Text(lowVolume.ToString(), lowVolumeColumnX, middleItemMarginTop, 14, lowVolumeColorText, true);

            mainPaint.MeasureText(goodVolume.ToString(), ref sKRectBounds);
            var goodVolumeColumnX = mainColumnMiddleX + columnWidth / 2 - (int)sKRectBounds.Width / 2;
            pageCommonSkia.Text(goodVolume.ToString(), goodVolumeColumnX, middleItemMarginTop, 14, null, true);

            mainPaint.MeasureText(highVolume.ToString(), ref sKRectBounds);
            var highVolumeColumnX = mainColumnRightX + columnWidth / 2 - (int)sKRectBounds.Width / 2;
            pageCommonSkia.Text(highVolume.ToString(), highVolumeColumnX, middleItemMarginTop, 14, null, true);

            var bottomItemMarginTop = baselineY + gutterColumnTextPadding + gutterSlidingColumnHeigh;

            var lowVolumeColumnTitle = Resources.ResultDetailsView_Low_Volume;
            mainPaint.MeasureText(lowVolumeColumnTitle, ref sKRectBounds);
            var lowVolumeColumnTitleX = mainColumnLeftX + columnWidth / 2 - (int)sKRectBounds.Width / 2;
            pageCommonSkia.Text(lowVolumeColumnTitle, lowVolumeColumnTitleX, bottomItemMarginTop, 14, lowVolumeColorText, false);

            var goodVolumeColumnTitle = Resources.ResultDetailsView_Good_Volume;
            mainPaint.MeasureText(goodVolumeColumnTitle, ref sKRectBounds);
            var goodVolumeColumnTitleX = mainColumnMiddleX + columnWidth / 2 - (int)sKRectBounds.Width / 2;
            pageCommonSkia.Text(goodVolumeColumnTitle, goodVolumeColumnTitleX, bottomItemMarginTop, 14, null, false);

            var highVolumeColumnTitle = Resources.ResultDetailsView_High_Volume;
            mainPaint.MeasureText(highVolumeColumnTitle, ref sKRectBounds);
            var highVolumeColumnTitleX = mainColumnRightX + columnWidth / 2 - (int)sKRectBounds.Width / 2;
            pageCommonSkia.Text(highVolumeColumnTitle, highVolumeColumnTitleX, bottomItemMarginTop, 14, null, false);

            canvas.Restore();
        }

        /// <summary>
        /// Builds a label of a value, a space and a unit. The value goes through
        /// MmToDepthUnitsTwoWayConverter, and the unit text is whatever DepthUnitsToStringConverter
        /// returns for a null input; a null unit leaves a trailing space.
        /// </summary>
        private string GetDepthUnitsValue(float value)
        {
            var convertValue = new MmToDepthUnitsTwoWayConverter().Convert(value, null, null, null);
            var convertor = new DepthUnitsToStringConverter();

            var depthUnitTitle = convertor.Convert(null, null, null, null)?.ToString();

            return $"{convertValue} {depthUnitTitle}";
        }

        /// <summary>
        /// Chooses the page length from Duration. Under 300 seconds, one page covers everything;
        /// from 300 to under 600, there are two pages of half each; from 600 on, each page covers
        /// 300 seconds. Examples: 240 s gives one page of 240 s, 450 s gives two pages of 225 s,
        /// and 1000 s gives ceil(3.33) = 4 pages, the last only partly filled. The first window
        /// starts at GetFirstEventStartTimeOnChart.
        /// </summary>
        private void CalculateTimePerPage()
        {
            startChartTime = mainSession.GetFirstEventStartTimeOnChart();
            if (mainSession.Duration.TotalSeconds < MaxDurationPerPageBySec)
            {
                durationPerPageBySec = mainSession.Duration.TotalSeconds;
            }
            else
            {
                durationPerPageBySec = mainSession.Duration.TotalSeconds < 600
                    ? mainSession.Duration.TotalSeconds / 2
                    : MaxDurationPerPageBySec;
            }

            estimateCountTimelinePages = Math.Ceiling(mainSession.Duration.TotalSeconds / durationPerPageBySec);
            // Only endChartTime passes through TrimMilliseconds here; startChartTime keeps
            // whatever the first event time holds.
            endChartTime = startChartTime.AddSeconds(durationPerPageBySec).TrimMilliseconds();
        }
    }
}
