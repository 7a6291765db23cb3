using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using SkillReporter.Core.Infrastructure.Helpers.BackgroundTasks;
using SkillReporter.Core.Models;
using Xunit;

namespace SkillReporter.Tests.Core
{
    /// <summary>Rules Core's jobs rest on: chart scaling and the task queue.</summary>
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
            // Three pieces, one slope each. Below the band, 0-50 mm spans 0-70 %, so 25 mm gives
            // 35 %. In the band, 50-60 mm spans 70-85 %, so 55 mm gives 77.5 %. Above it, 60-70 mm
            // spans 85-100 %, so 80 mm extends that slope to 115 %.
            var scale = new ChartTrendingCalculation(70, 85, 0, 70, 50, 60);

            // With keepInChart the result is clamped to 0-100, so 80 mm gives 100 % and -10 mm
            // gives 0 %.
            Assert.Equal(expected, scale.GetRelativePercentagePointPosition(value, keepInChart), 3);
            // The inverted position is 100 minus the unclamped position, so 80 mm gives -15 %.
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
            // This task is added after the parallel pair, so it runs after both and alone, which
            // is why it logs without the lock.
            queue.Add(() => { log.Add("serial"); return Task.CompletedTask; }, false);
            // Though parallel, this task follows a serial one and so runs only after it.
            queue.Add(() => { log.Add("last"); return Task.CompletedTask; }, true);
            Assert.True(queue.HaveTask);

            await queue.Execute();

            Assert.Equal(new[] { "parallel", "parallel", "serial", "last" }, log);
            // Completed is raised once per Execute, not once per task.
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

            // A task's exception comes out of Execute itself.
            await Assert.ThrowsAsync<InvalidOperationException>(queue.Execute);

            // Completed is still raised and IsBusy is cleared after the failure.
            Assert.Equal(1, completed);
            Assert.False(queue.IsBusy);
        }
    }
}
