/*
 * Turns streamed compression, hand-position and rate data into chart series. The caller first runs
 * InitializeCompressionPointsOnCompressionPath to tag one compression's points with roles (max,
 * middle-up, min, middle-down, relaxation) and quality. AddCompressionPath then finds points by
 * those tags, and ProcessCompressionPath cuts them into up to three coloured segments. Those
 * segments go into the caller's path list ahead of its last entry, which is kept as a trailing
 * path starting at the release point. Hand-position areas are merged when they are less than a
 * second apart, and rate points start a new path after a gap of more than three seconds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zalrevel.Ble.ServiceDefinitions.Compression;
using Zalrevel.Life.Charts;
using Zalrevel.Life.Charts.Abstractions;
using SkillReporter.Core.Models.Charts;
using SkillReporter.Core.Models.Training;
using SkillReporter.Core.Services.Analytics;
using SkiaSharp;

namespace SkillReporter.Core.Infrastructure.Helpers
{
    public static partial class ChartHelper
    {
        /// <summary>
        /// Tags the points of one compression in place, setting the PointType and IsGood of
        /// selected points. It returns early when there are no points or no middle-up point can be
        /// found, which leaves the later roles unset. Every element must be a
        /// CompressionPointModel: the `as` casts would give null for other types and the ordering
        /// lambdas would throw.
        /// </summary>
        public static void InitializeCompressionPointsOnCompressionPath(
            IEnumerable<IChartPoint> from,
            CompressionCompleteEvent completeEvent,
            LimitsSettingsModel limits,
            bool hasTooDeepCompressionsTurnOn)
        {
            if (from == null) return;

            // The start point is the earliest TimeStamp, with ties broken by the smallest
            // RealValue; it is always marked good.
            var firstMaxPoint = from.OrderBy(x => (x as CompressionPointModel).TimeStamp).ThenBy(x => (x as CompressionPointModel).RealValue).FirstOrDefault() as CompressionPointModel;
            if (firstMaxPoint == null) return;

            firstMaxPoint.PointType = CompressionPointType.MaxCompressionPoint;
            firstMaxPoint.IsGood = true;

            // The deepest point is the one with the highest RealValue, picked regardless of time.
            // If it is the same object as the start point, this overwrites that point's role.
            var firstMinPoint = from.OrderByDescending(x => (x as CompressionPointModel).RealValue).FirstOrDefault() as CompressionPointModel;
            if (firstMinPoint == null) return;

            firstMinPoint.PointType = CompressionPointType.MinCompressionPoint;
            // For example, with limits 50..60 a RealValue of 55 is good, while 65 is good only
            // when the too-deep check is switched off; anything below 50 is bad.
            firstMinPoint.IsGood =
                firstMinPoint.RealValue >= limits.CompressionLimits.LowerLimit && firstMinPoint.RealValue <= limits.CompressionLimits.UpperLimit || //INFO compression is normal
                firstMinPoint.RealValue > limits.CompressionLimits.UpperLimit && !hasTooDeepCompressionsTurnOn; //INFO compression is too deep

            // The latest TimeStamp becomes the relaxation point, and it is bad when the completion
            // event reports an incomplete release.
            var firstReleasePoint = from.OrderByDescending(x => (x as CompressionPointModel).TimeStamp).FirstOrDefault() as CompressionPointModel;
            if (firstReleasePoint != null)
            {
                firstReleasePoint.PointType = CompressionPointType.RelaxationPoint;
                firstReleasePoint.IsGood = !completeEvent.IncompleteRelease;
            }

            //INFO marker between "up"-points
            var middleUpValue = (firstMaxPoint.Value - firstMinPoint.Value) / 2 + firstMinPoint.Value;
            // Candidates are the points in the sequence's own order from the max point up to, but
            // not including, the min point. The one whose Value is nearest the midpoint wins, and
            // OrderBy keeps the first on ties. For example, a max Value of 100 and a min Value of
            // 20 give a target of 60.
            var firstMiddleUpPoint = from
                .SkipWhile(x => ((CompressionPointModel)x).PointType != CompressionPointType.MaxCompressionPoint)
                .TakeWhile(x => ((CompressionPointModel)x).PointType != CompressionPointType.MinCompressionPoint)
                .OrderBy(x => Math.Abs((long)((CompressionPointModel)x).Value - middleUpValue)).FirstOrDefault() as CompressionPointModel;

            // Without a middle-up point the method stops here, so no middle-down point is tagged
            // either.
            if (firstMiddleUpPoint != null)
                firstMiddleUpPoint.PointType = CompressionPointType.MiddleUpPoint;
            else
                return;

            //INFO marker between "down"-points
            var middleDownValue = (firstReleasePoint.Value - firstMinPoint.Value) / 2 + firstMinPoint.Value;
            // The same nearest-to-midpoint search, run between the min point and the relaxation
            // point.
            var firstMiddleDownPoint = from
                .SkipWhile(x => ((CompressionPointModel)x).PointType != CompressionPointType.MinCompressionPoint)
                .TakeWhile(x => ((CompressionPointModel)x).PointType != CompressionPointType.RelaxationPoint)
                .OrderBy(x => Math.Abs((long)((CompressionPointModel)x).Value - middleDownValue)).FirstOrDefault() as CompressionPointModel;

            if (firstMiddleDownPoint != null)
                firstMiddleDownPoint.PointType = CompressionPointType.MiddleDownPoint;
        }

        /// <summary>
        /// Appends the chart paths for one compression to `to`, using the roles already set on the
        /// points. Segments are inserted before the last entry of `to`, and that entry is then
        /// replaced by the points from the last relaxation point onward. `to` is therefore expected
        /// to hold at least one path. ReducePoints thins each segment using minPointsIntervalMs.
        /// </summary>
        public static void AddCompressionPath(IEnumerable<IChartPoint> from, IList<IChartPath> to, int minPointsIntervalMs = 1)
        {
            if (from == null || to == null)
                return;

            // Any exception is reported to crash analytics and swallowed, so `to` may be left
            // partly updated.
            try
            {
                var maxPoint = from.FirstOrDefault(x => ((CompressionPointModel)x).PointType == CompressionPointType.MaxCompressionPoint);
                var startPoint = from.FirstOrDefault();

                // This branch is taken when the max point's TimeStamp is at least 1000 after the
                // first point's. The points leading up to the max then get their own path.
                if (maxPoint is CompressionPointModel maxPointModel && startPoint is CompressionPointModel startPointModel && maxPointModel?.TimeStamp - startPointModel?.TimeStamp >= 1000)
                {
                    var timeSpanPath = new CompressionPathModel {IsGood = true};
                    // The lead-in is everything before the first max-tagged point, plus that max
                    // point.
                    timeSpanPath.AddRange(from.TakeWhile(x => ((CompressionPointModel)x).PointType != CompressionPointType.MaxCompressionPoint));
                    timeSpanPath.Add(from.First(x => ((CompressionPointModel)x).PointType == CompressionPointType.MaxCompressionPoint));

                    var reducedTimeSpanPath = ReducePoints(timeSpanPath, minPointsIntervalMs);

                    var relaxationPath = new CompressionPathModel {IsGood = true};
                    // A lead-in of only one or two points is not drawn separately; its first
                    // reduced point instead starts the compression path.
                    if (timeSpanPath.Count > 2)
                        to.Insert(to.Count - 1, reducedTimeSpanPath);
                    else
                        relaxationPath.Add(reducedTimeSpanPath.Values[0]);

                    // The compression body runs from the max point up to, but not including, the
                    // first relaxation point, in sequence order.
                    relaxationPath.AddRange(from
                        .SkipWhile(x => ((CompressionPointModel)x).PointType != CompressionPointType.MaxCompressionPoint)
                        .TakeWhile(x => ((CompressionPointModel)x).PointType != CompressionPointType.RelaxationPoint));

                    var lastReleasePoint = from.LastOrDefault(y => ((CompressionPointModel)y).PointType == CompressionPointType.RelaxationPoint);
                    // Paths are keyed by Position, so the release point is only added if its
                    // Position is not already there.
                    if (lastReleasePoint != null && !relaxationPath.ContainsKey(lastReleasePoint.Position))
                        relaxationPath.Add(lastReleasePoint);

                    relaxationPath.IsCompression = true;

                    var processedCompressionPath = ProcessCompressionPath(relaxationPath);

                    if (processedCompressionPath.Count > 0)
                    {
                        foreach (var partOfPath in processedCompressionPath)
                        {
                            var reducedPath = ReducePoints(partOfPath, minPointsIntervalMs);
                            to.Insert(to.Count - 1, reducedPath);
                        }

                        // The previous trailing entry is dropped and replaced by the points from
                        // the release point to the end of the input.
                        var lastReleasePointPath = new CompressionPathModel();
                        lastReleasePointPath.AddRange(from.SkipWhile(x => x.Position != lastReleasePoint.Position));
                        to.RemoveAt(to.Count - 1);
                        to.Add(lastReleasePointPath);
                    }
                }
                else
                {
                    // This is the short-lead-in case, where the first point itself is treated as
                    // the max.
                    var path = new CompressionPathModel();
                    var oldMaxPoint = from.FirstOrDefault(p => ((CompressionPointModel)p).PointType == CompressionPointType.MaxCompressionPoint) as CompressionPointModel;
                    var newPoint = (CompressionPointModel)from.FirstOrDefault();

                    if (oldMaxPoint != null && newPoint != null
                    ) //INFO last path must starts with max compression point. skip last wrong point with old values
                    {
                        // A copy of the first point, tagged as max, heads the path so the path
                        // always starts with a max point; the original point keeps its own role.
                        var maxCompressionPoint = new CompressionPointModel(newPoint.Position, newPoint.Value)
                        {
                            IsGood = newPoint.IsGood,
                            PointType = CompressionPointType.MaxCompressionPoint,
                            TimeStamp = newPoint.TimeStamp,
                            RealValue = newPoint.RealValue
                        };
                        path.Add(maxCompressionPoint);
                        // Skip(1) leaves out the original first point that the copy stands in for.
                        path.AddRange(from.Skip(1).TakeWhile(x => ((CompressionPointModel)x).PointType != CompressionPointType.RelaxationPoint));
                    }
                    else
                    {
                        // With no max point, only the tail from the last relaxation point is
                        // appended. It is added as a new entry rather than replacing the last one,
                        // and nothing else is drawn.
                        if (oldMaxPoint == null)
                        {
                            var partOfPath = new CompressionPathModel();
                            var releasePoint = from.LastOrDefault(y => ((CompressionPointModel)y).PointType == CompressionPointType.RelaxationPoint);
                            if (releasePoint != null)
                            {
                                partOfPath.AddRange(from.SkipWhile(x => x.Position != releasePoint.Position));
                                to.Add(partOfPath);
                            }
                        }

                        return; //No need to process this point. It is not max compression point
                    }

                    // Unlike the other branch, this adds the release point without a ContainsKey
                    // check.
                    var lastReleasePoint = from.LastOrDefault(y => ((CompressionPointModel)y).PointType == CompressionPointType.RelaxationPoint);
                    if (lastReleasePoint != null)
                        path.Add(lastReleasePoint);

                    path.IsCompression = true;

                    var processedCompressionPath = ProcessCompressionPath(path);
                    if (processedCompressionPath.Count > 0)
                    {
                        foreach (var partOfPath in processedCompressionPath)
                        {
                            var reducedPath = ReducePoints(partOfPath, minPointsIntervalMs);
                            to.Insert(to.Count - 1, reducedPath);
                        }

                        var lastReleasePointPath = new CompressionPathModel();
                        lastReleasePointPath.AddRange(from.SkipWhile(x => x.Position != lastReleasePoint.Position));
                        to.RemoveAt(to.Count - 1);
                        to.Add(lastReleasePointPath);
                    }
                }
            }
            catch (Exception exception)
            {
                CrashAnalyticsService.Instance.TrackError(exception);
            }
        }

        /// <summary>
        /// Splits a compression path into max→middle-up, middle-up→middle-down and
        /// middle-down→release segments, each coloured by the quality of its key point. A segment
        /// is left out when its bounding marker or key point is missing, so the list can hold zero
        /// to three entries. A path not flagged as a compression is returned alone.
        /// </summary>
        public static List<CompressionPathModel> ProcessCompressionPath(CompressionPathModel path)
        {
            var result = new List<CompressionPathModel>();

            if (path.IsCompression)
            {
                //INPUT max -> up -> min -> release

                //INFO compression-path #1: max-to-up paths

                var maxToUp = new CompressionPathModel {IsCompression = true};

                // Points come before the first middle-up marker, and the marker itself is appended
                // next, so adjacent segments share their boundary point.
                var from = path.Values.TakeWhile(x => (x as CompressionPointModel).PointType != CompressionPointType.MiddleUpPoint);
                maxToUp.AddRange(from);

                var middleUpPoint = path.Values.FirstOrDefault(x => ((CompressionPointModel)x).PointType == CompressionPointType.MiddleUpPoint);
                if (middleUpPoint != null)
                {
                    maxToUp.Add(middleUpPoint);
                    var maxCompressionPoint = maxToUp.Values.FirstOrDefault(x => ((CompressionPointModel)x).PointType == CompressionPointType.MaxCompressionPoint) as CompressionPointModel;
                    // The segment is kept only if it contains the max point, whose IsGood sets the
                    // segment's colour.
                    if (maxCompressionPoint != null)
                    {
                        maxToUp.IsGood = maxCompressionPoint.IsGood;
                        result.Add(maxToUp);
                    }
                }

                //OUTPUT max -> up -> min -> release
                //        ^^^^^^^

                //INFO compression-path #2: up-to-min paths

                var upToMin = new CompressionPathModel {IsCompression = true};
                // If there is no middle-up marker, SkipWhile leaves nothing, so this segment can
                // only hold the middle-down point and is then dropped.
                var fromMiddleUp = path.Values.SkipWhile(x => ((CompressionPointModel)x).PointType != CompressionPointType.MiddleUpPoint);
                var middleUpToMiddleDown = fromMiddleUp.TakeWhile(x => ((CompressionPointModel)x).PointType != CompressionPointType.MiddleDownPoint);
                upToMin.AddRange(middleUpToMiddleDown);

                var middleDownPoint = path.Values.FirstOrDefault(x => ((CompressionPointModel)x).PointType == CompressionPointType.MiddleDownPoint);
                if (middleDownPoint != null)
                {
                    upToMin.Add(middleDownPoint);
                    // The segment is kept only if the min point falls inside it; its quality
                    // colours the segment.
                    var minCompressionPoint = upToMin.Values.FirstOrDefault(x => ((CompressionPointModel)x).PointType == CompressionPointType.MinCompressionPoint) as CompressionPointModel;

                    if (minCompressionPoint != null)
                    {
                        upToMin.IsGood = minCompressionPoint.IsGood;
                        result.Add(upToMin);
                    }
                }

                //OUTPUT max -> up -> min -> release
                //             ^^^^^^

                //INFO compression-path #3: min-to-release paths

                var minToRelease = new CompressionPathModel() {IsCompression = true};
                var middleDownPointForRelease = path.Values.FirstOrDefault(x => ((CompressionPointModel)x).PointType == CompressionPointType.MiddleDownPoint);

                if (middleDownPointForRelease != null)
                {
                    // The segment starts at the middle-down point so it joins the previous
                    // segment's end.
                    minToRelease.Add(middleDownPointForRelease);

                    var fromMiddleDown = path.Values.SkipWhile(x => ((CompressionPointModel)x).PointType != CompressionPointType.MiddleDownPoint);
                    var middleDownToRelease = fromMiddleDown.TakeWhile(x => ((CompressionPointModel)x).PointType != CompressionPointType.RelaxationPoint);
                    minToRelease.AddRange(middleDownToRelease);

                    var releaseCompressionPoint = path.Values.FirstOrDefault(x => ((CompressionPointModel)x).PointType == CompressionPointType.RelaxationPoint);
                    // The release point closes the segment and decides its colour.
                    if (releaseCompressionPoint is CompressionPointModel releasePoint)
                    {
                        minToRelease.IsGood = releasePoint.IsGood;
                        minToRelease.Add(releasePoint);
                        result.Add(minToRelease);
                    }
                }
            }
            else
            {
                // Non-compression paths pass through unsplit as a single-entry list.
                result.Add(path);
            }

            return result;
        }

        /// <summary>
        /// A point counts as important when any role has been assigned to it.
        /// </summary>
        public static bool IsCompressionPointImportant(CompressionPointModel point)
        {
            return point.PointType != CompressionPointType.Undefined;
        }

        /// <summary>
        /// Builds a smooth path through the points (the chart library's spline).
        /// </summary>
        public static SKPath CreateSpline(SKPath appendTo, params SKPoint[] points) => Zalrevel.Life.Charts.Helpers.ChartHelper.CreateSpline(appendTo, points);

        /// <summary>
        /// Adds a hand-position interval to the axis areas. It merges with the last area when this
        /// interval starts less than 1000 ms after that area ends. A negative gap, where the
        /// intervals overlap, also merges.
        /// </summary>
        public static void AddHandPositionArea(DateTime from, DateTime to, bool isGood, IAxisData destination)
        {
            if (destination.Areas.Count > 0)
            {
                var totalMsToLastPoint = (from - destination.Areas.Last().To).TotalMilliseconds;
                if (totalMsToLastPoint < 1000)
                {
                    // The last area must be a HandPositionAreaModel. With the same quality it is
                    // stretched to `to`. Otherwise a new area starts at the last area's end, so
                    // the gap is closed and not left blank. For example, an area ending at 5.0 s
                    // followed by one starting at 5.6 s gives a 600 ms gap and merges.
                    var lastArea = (HandPositionAreaModel)destination.Areas.Last();
                    if (lastArea.IsGood == isGood)
                        destination.Areas.Last().To = to;
                    else
                        destination.Areas.Add(new HandPositionAreaModel(destination.Areas.Last().To, to, isGood));
                }
                else
                    destination.Areas.Add(new HandPositionAreaModel(from, to, isGood));
            }
            else
            {
                destination.Areas.Add(new HandPositionAreaModel(from, to, isGood));
            }
        }

        /// <summary>
        /// Adds a rate point, placed at the event's end time, to the current rate path. A new path
        /// is started when there is none, when the last path is empty, or when the event begins
        /// more than 3000 ms after the last point. isGoodRate only colours newly started paths.
        /// </summary>
        public static void AddPointToRatePath(DateTime beginEventPosition, DateTime endEventPosition, float scaledValue, IChartData destination, bool isGoodRate)
        {
            var newPoint = new ChartPoint(endEventPosition, scaledValue);
            if (destination.Paths.Count > 0 && destination.Paths.Last().Values.Count > 0)
            {
                var totalMsToLastPoint = (beginEventPosition - destination.Paths.Last().Values.Last().Position).TotalMilliseconds;
                if (totalMsToLastPoint > 3000)
                {
                    destination.Paths.Add(new RatePathModel() { IsGood = isGoodRate });
                }
            }
            else
            {
                destination.Paths.Add(new RatePathModel() { IsGood = isGoodRate });
            }

            // A point whose Position already exists in the path is dropped, since paths are keyed
            // by Position.
            if (!destination.Paths.Last().ContainsKey(newPoint.Position))
                destination.Paths.Last().Add(newPoint);
        }
    }
}
