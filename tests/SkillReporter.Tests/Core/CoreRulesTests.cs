using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MvvmCross;
using SkillReporter.Core.Infrastructure.Helpers.BackgroundTasks;
using SkillReporter.Core.Models;
using SkillReporter.Core.Models.Charts;
using SkillReporter.Core.Models.Training;
using SkillReporter.Core.Services.Database;
using Xunit;
using Zalrevel.Ble.ServiceDefinitions.Session;
using Zalrevel.Life.Charts;

namespace SkillReporter.Tests.Core
{
    /// <summary>Rules Core's jobs rest on: chart scaling, the task queue, a session kept in the database.</summary>
    [Collection(AppCollection.Name)]
    public class CoreRulesTests
    {
        /// <summary>The compressions chart's scale (BaseTrainingSessionItemViewModel): 0-70 mm, the 50-60 mm target band drawn at 70-85 %.</summary>
        [Theory]
        [InlineData(0f, false, 0f)]
        [InlineData(25f, false, 35f)]
        [InlineData(50f, false, 70f)]
        [InlineData(55f, false, 77.5f)]
        [InlineData(60f, false, 85f)]
        [InlineData(70f, false, 100f)]
        [InlineData(80f, false, 115f)]
        [InlineData(80f, true, 100f)]
        [InlineData(-10f, true, 0f)]
        public void AValueIsPlacedOnTheChartByThePieceOfTheScaleItFallsIn(float value, bool keepInChart, float expected)
        {
            var scale = new ChartTrendingCalculation(70, 85, 0, 70, 50, 60);

            Assert.Equal(expected, scale.GetRelativePercentagePointPosition(value, keepInChart), 3);
            Assert.Equal(100 - scale.GetRelativePercentagePointPosition(value, false), scale.GetInvertedRelativePercentagePointPosition(value), 3);
        }

        [Fact]
        public async Task TheQueueRunsNeighbouringParallelTasksTogetherAndASerialTaskAfterThem()
        {
            var queue = new TaskQueue();
            var log = new List<string>();
            var firstStarted = new TaskCompletionSource();
            var secondStarted = new TaskCompletionSource();
            var completed = 0;
            queue.Completed += (s, e) => completed++;

            // Each parallel task waits for the other to start: run one after the other they would time out.
            queue.Add(async () => { firstStarted.SetResult(); await secondStarted.Task.WaitAsync(TimeSpan.FromSeconds(5)); lock (log) log.Add("parallel"); }, true);
            queue.Add(async () => { secondStarted.SetResult(); await firstStarted.Task.WaitAsync(TimeSpan.FromSeconds(5)); lock (log) log.Add("parallel"); }, true);
            queue.Add(() => { log.Add("serial"); return Task.CompletedTask; }, false);
            queue.Add(() => { log.Add("last"); return Task.CompletedTask; }, true);
            Assert.True(queue.HaveTask);

            await queue.Execute();

            Assert.Equal(new[] { "parallel", "parallel", "serial", "last" }, log);
            Assert.Equal(1, completed);
            Assert.False(queue.HaveTask);
            Assert.False(queue.IsBusy);
        }

        [Fact]
        public async Task TheQueueRaisesCompletedEvenWhenATaskFails()
        {
            var queue = new TaskQueue();
            var completed = 0;
            queue.Completed += (s, e) => completed++;
            queue.Add(() => Task.FromException(new InvalidOperationException("failed")), false);

            await Assert.ThrowsAsync<InvalidOperationException>(queue.Execute);

            Assert.Equal(1, completed);
            Assert.False(queue.IsBusy);
        }

        /// <summary>Saved through Core's mapper into the session table and loaded back: events, score and charts come back from their JSON columns.</summary>
        [Fact]
        public async Task ASavedSessionLoadsBackWithItsEventsScoreAndCharts()
        {
            var database = Mvx.IoCProvider.Resolve<IDatabaseService>();
            await database.InitializeAsync();
            var start = new DateTime(2026, 3, 1, 10, 0, 0);
            var compressions = new CompressionPathModel { IsGood = false, IsCompression = true };
            compressions.Add(new CompressionPointModel(start.AddMilliseconds(100), 40) { RealValue = 30, TimeStamp = 100 });
            compressions.Add(new CompressionPointModel(start.AddMilliseconds(200), 20) { RealValue = 55, TimeStamp = 200 });
            var rate = new RatePathModel { IsGood = true };
            rate.Add(new ChartPoint(start.AddSeconds(1), 50));
            var session = new TraningSessionDataModel
            {
                Title = "Round trip",
                CreatedAt = start,
                Score = new Scoring { TotalScore = 87, CompressionScore = 90 },
                CompressionData = new List<CompressionEventModel> { new CompressionEventModel { MaxCompressionDepth = 55, CompressionRate = 110, TimeToPeak = 150 } },
                VentilationData = new List<VentilationEventModel> { new VentilationEventModel { PeakVolume = 520, InflationTime = 1000 } },
            };
            session.CompressionsChartDataToDraw.Paths.Add(compressions);
            session.VentilationRateChartData.Paths.Add(rate);
            session.VentilationsChartData.Points.Add(new VentilationPointModel(start.AddSeconds(2), 60, true, 2000) { RealValue = 520 });
            session.PausesAxisData.Areas.Add(new PauseAreaModel(start.AddSeconds(3), start.AddSeconds(8), false));

            var id = await database.SaveAsync(session);
            var loaded = (await database.LoadAllSessionsAsync()).Single(s => s.Id == id);
            await database.DeleteAsync(id);

            Assert.Equal("Round trip", loaded.Title);
            Assert.Equal(start, loaded.CreatedAt);
            Assert.Equal(87, loaded.Score.TotalScore);
            Assert.Equal(55, loaded.CompressionData.Single().MaxCompressionDepth);
            Assert.Equal(520, loaded.VentilationData.Single().PeakVolume);

            var path = Assert.IsType<CompressionPathModel>(loaded.CompressionsChartDataToDraw.Paths.Single());
            Assert.False(path.IsGood);
            Assert.True(path.IsCompression);
            Assert.Equal(new[] { 30f, 55f }, path.Values.Cast<CompressionPointModel>().Select(p => p.RealValue));
            Assert.Equal(start.AddMilliseconds(200), path.Values[1].Position);
            var ratePath = Assert.IsType<RatePathModel>(loaded.VentilationRateChartData.Paths.Single());
            Assert.True(ratePath.IsGood);
            Assert.Equal(50, ratePath.Values.Single().Value);
            var ventilation = Assert.IsType<VentilationPointModel>(loaded.VentilationsChartData.Points.Single());
            Assert.Equal(520, ventilation.RealValue);
            var pause = Assert.IsType<PauseAreaModel>(loaded.PausesAxisData.Areas.Single());
            Assert.Equal(start.AddSeconds(8), pause.To);
            Assert.False(pause.IsGood);
        }
    }
}
