/*
 * Exposes values for the running app: the current user, session flags, timing and protocol
 * choices, sound state, session history, connection type, arranged manikin ids and training view.
 * FeatureFlags is the only member without a setter.
 */
using System.Collections.Generic;
using SkillReporter.Core.Models;
using SkillReporter.Core.Models.Enums;
using SkillReporter.Core.Models.Training;

namespace SkillReporter.Core.Services.Runtime
{
	public interface IRuntimeValuesService
	{
		bool IsSessionStarted { get; set; }

		UserData User { get; set; }

		SessionTimeType SessionTimeType { get; set; }

		ResuscitationProtocolType ResuscitationProtocolType { get; set; }

		bool IsSoundTurnedOn { get; set; }

		List<TraningSessionDataModel> SessionsHistory { get; set; }

		ConnectionDeviceType ConnectioneType { get; set; }
		IEnumerable<string> ArrangedManikinId { get; set; }

		TrainingView TrainingView { get; set; }

		FeatureFlags FeatureFlags { get; }

		/// <summary>
		/// Kept apart from IsSessionStarted, so the two flags must be set separately.
		/// </summary>
		bool IsSessionFinished { get; set; }
	}
}
