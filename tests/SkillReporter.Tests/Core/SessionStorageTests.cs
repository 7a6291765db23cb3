using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MvvmCross;
using SkillReporter.Core.Models.Charts;
using SkillReporter.Core.Models.Training;
using SkillReporter.Core.Services.Database;
using SkillReporter.Core.Services.Network;
using SkillReporter.Core.Services.Runtime;
using SkillReporter.Tests.BackEnd;
using Xunit;
using Zalrevel.Ble.ServiceDefinitions.Session;
using Zalrevel.Life.Charts;

namespace SkillReporter.Tests.Core
{
    /// <summary>A session kept in the app's database.</summary>
    [Collection(AppCollection.Name)]
    public class SessionStorageTests : IClassFixture<ApiServerFixture>
    {
        public SessionStorageTests(ApiServerFixture server)
        {
            // Sign-in below goes to the fixture's API server.
            server.PointAppAtServer();
        }

        /// <summary>
        /// A signed-in user's session saved through Core's mapper into the session table and loaded back: events,
        /// score and charts come back from their JSON columns (sign-in leaves JsonConvert's defaults camel-cased).
        /// </summary>
        [Fact]
        public async Task ASavedSessionLoadsBackWithItsEventsScoreAndCharts()
        {
            // The round trip runs with a signed-in user set in the runtime values. It is cleared
            // again before the assertions so later tests start signed out.
            var signIn = await Mvx.IoCProvider.Resolve<IApiService>().AuthorizeAsync(ApiServerFixture.PaidEmail, ApiServerFixture.Password, CancellationToken.None);
            var runtimeValues = Mvx.IoCProvider.Resolve<IRuntimeValuesService>();
            runtimeValues.User = signIn.UserData;
            var database = Mvx.IoCProvider.Resolve<IDatabaseService>();
            await database.InitializeAsync();
            // A fixed time without milliseconds lets CreatedAt and point positions be compared
            // exactly after loading.
            var start = new DateTime(2026, 3, 1, 10, 0, 0);
            var compressions = new CompressionPathModel { IsGood = false, IsCompression = true };
            // The drawn value and RealValue differ, so the assertion shows RealValue itself is
            // kept.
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
            // A new session already holds these chart collections; the data is added to them.
            session.CompressionsChartDataToDraw.Paths.Add(compressions);
            session.VentilationRateChartData.Paths.Add(rate);
            session.VentilationsChartData.Points.Add(new VentilationPointModel(start.AddSeconds(2), 60, true, 2000) { RealValue = 520 });
            session.PausesAxisData.Areas.Add(new PauseAreaModel(start.AddSeconds(3), start.AddSeconds(8), false));

            var id = await database.SaveAsync(session);
            var loaded = (await database.LoadAllSessionsAsync()).Single(s => s.Id == id);
            // The row is deleted before any assertion, so a failing one leaves no session behind.
            await database.DeleteAsync(id);
            runtimeValues.User = null;

            Assert.Equal("Round trip", loaded.Title);
            Assert.Equal(start, loaded.CreatedAt);
            Assert.Equal(87, loaded.Score.TotalScore);
            Assert.Equal(55, loaded.CompressionData.Single().MaxCompressionDepth);
            Assert.Equal(520, loaded.VentilationData.Single().PeakVolume);

            // IsType checks that the concrete path type, not only the base, comes back from the
            // JSON column.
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
