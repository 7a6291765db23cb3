using System;
using System.Collections.Generic;
using System.Linq;
using Zalrevel.Ble.ServiceDefinitions.Session;
using Zalrevel.Life.Charts;
using SkillReporter.Core.Models.Charts;
using SkillReporter.Core.Models.Devices.Manikins;
using SkillReporter.Core.Models.Enums;

namespace SkillReporter.Core.Models.Training
{
    /// <summary>
    /// One training session in memory. The stored members carry the names of
    /// TraningSessionDbEntity, so the mapper copies them both ways; a new session starts with
    /// empty event lists and charts.
    /// </summary>
    public class TraningSessionDataModel
    {
        private bool isUpdatedResult;

        public event EventHandler ResultUpdated;

        public int Id { get; set; }
        public string Title { get; set; }

        public ResuscitationProtocolType Protocol { get; set; }
        public ChestCompressionTargetType ChestCompressionTarget { get; set; }
        public CprType CprType { get; set; }
        public GuidelineType Guideline { get; set; }

        public DateTime CreatedAt { get; set; }
        public DateTime FirstEventStartTime { get; set; }
        public DateTime FirstCompressionTime { get; set; }

        public bool IsHandPositionAvailable { get; set; }
        public bool HasHandPositionFeedbackTurnOn { get; set; }
        public bool HasTooDeepCompressionsTurnOn { get; set; }

        public DeviceInfo DeviceInfo { get; set; }
        public CurrentCprDataModel CprData { get; set; }
        public SessionStatisticModel SessionStatistic { get; set; } = new SessionStatisticModel();
        public LimitsSettingsModel Limits { get; set; }
        public Scoring Score { get; set; }
        public AdditionalScoring AdditionalScoring { get; set; }
        public EpisodeDuration EpisodeDuration { get; set; }

        public IList<CompressionEventModel> CompressionData { get; set; } = new List<CompressionEventModel>();
        public IList<VentilationEventModel> VentilationData { get; set; } = new List<VentilationEventModel>();
        public IList<InactivityModel> VentilationInactivityData { get; set; } = new List<InactivityModel>();
        public IList<InactivityModel> CompressionInactivityData { get; set; } = new List<InactivityModel>();
        public IList<ShockEventModel> ShockData { get; set; } = new List<ShockEventModel>();

        public AsyncSafeChartData CompressionsChartDataToDraw { get; set; } = new AsyncSafeChartData();
        public AsyncSafeChartData CompressionsChartRowData { get; set; } = new AsyncSafeChartData();
        public AxisData PausesAxisData { get; set; } = new AxisData();
        public AxisData HandPositionAxisData { get; set; } = new AxisData();
        public AsyncSafeChartData CompressionRateChartData { get; set; } = new AsyncSafeChartData();
        public ChartData VentilationsChartData { get; set; } = new ChartData();
        public AsyncSafeChartData VentilationRateChartData { get; set; } = new AsyncSafeChartData();

        // Not stored: these live only while the session is on screen.

        public ManikinDevice Manikin { get; set; }

        public IEnumerable<ImprovementTip> Tips { get; set; }

        public bool HasDisconnectedPerSession { get; set; }

        public bool HasMovingScoring { get; set; }

        /// <summary>
        /// Set once the device's final statistics and score are in; raises ResultUpdated.
        /// </summary>
        public bool IsUpdatedResult
        {
            get => isUpdatedResult;
            set
            {
                isUpdatedResult = value;
                ResultUpdated?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// The session length the app measured.
        /// </summary>
        public TimeSpan Duration => SessionStatistic?.SummaryStatisticChestCompressionFraction?.SessionDuration ?? TimeSpan.Zero;

        /// <summary>
        /// The length shown to the user: the manikin's own session length once known, else Duration.
        /// </summary>
        public TimeSpan VisualDuration => SessionStatistic?.SummaryStatisticChestCompressionFraction?.ManikinSessionDuration is TimeSpan manikinDuration && manikinDuration > TimeSpan.Zero
            ? manikinDuration
            : Duration;

        public float CurrentScore => Score == null ? 0f : Score.TotalScore;

        /// <summary>
        /// Compression and ventilation inactivity together.
        /// </summary>
        public IEnumerable<InactivityModel> InactivityData => (CompressionInactivityData ?? Enumerable.Empty<InactivityModel>())
            .Concat(VentilationInactivityData ?? Enumerable.Empty<InactivityModel>());
    }
}
