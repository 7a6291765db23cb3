/*
 * Declares session control for manikins: starting, auto-starting, stopping and aborting, each for
 * one manikin or many, plus toggling foreign-object training and moving-average scoring. It also
 * updates and tracks score and statistic data for finished sessions from a duration and start
 * time, gives improvement tips and subscribes to a manikin's events.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using SkillReporter.Core.Models;
using SkillReporter.Core.Models.Devices.Manikins;
using SkillReporter.Core.Models.Training;

namespace SkillReporter.Core.Services.Sessions
{
	public interface ISessionsService
	{
		Task StartSessionAsync(IEnumerable<ManikinDevice> manikins);

		/// <summary>
		/// The single-manikin start requires addDelay, while the multi-manikin start has no delay
		/// or compression-only option.
		/// </summary>
		Task StartSessionAsync(ManikinDevice manikin, bool addDelay, bool compressionOnly = false);

		Task AutoStartSessionAsync(IEnumerable<ManikinDevice> manikins, bool compressionOnly = false);

		Task StopSessionAsync(IEnumerable<ManikinDevice> manikin, bool addDelay);

		Task StopSessionAsync(ManikinDevice manikin, bool addDelay);

		Task AbortSessionAsync(IEnumerable<ManikinDevice> manikins);

		/// <summary>
		/// Here addDelay defaults to false, while the single-manikin start and stop calls require
		/// it.
		/// </summary>
		Task AbortSessionAsync(ManikinDevice manikin, bool addDelay = false);

		Task SetForeignObjectTrainingAsync(IEnumerable<ManikinDevice> devices, bool isEnable);

		Task SetMovingAverageScoringAsync(ManikinDevice manikin, bool isEnable);

		/// <summary>
		/// Takes many sessions; the statistic and score updates below each take one.
		/// </summary>
		Task UpdateSessionScoreStatisticAsync(IEnumerable<TraningSessionDataModel> sessionData, TimeSpan duration, DateTime startTime);

		Task UpdateSessionStatisticAsync(TraningSessionDataModel data, TimeSpan duration, DateTime startTime);

		Task UpdateSessionScoreAsync(TraningSessionDataModel data, TimeSpan duration, DateTime startTime);

		Task TrackSessionStatisticAsync(IEnumerable<TraningSessionDataModel> sessionData);

		/// <summary>
		/// The only synchronous method here, so tips come straight from the session data passed in.
		/// </summary>
		IEnumerable<ImprovementTip> GetTipForImprovement(TraningSessionDataModel session);

		Task<SubscriptionEventHandler> SubscribeEventsAsync(ManikinDevice manikin);

		Task<bool> IsSessionRunningAsync(ManikinDevice manikin);
	}
}
