/*
 * Holds the app's shared, mutable runtime state: session flags, the current user, connection and
 * training settings, sound preference, past session results and feature flags. It has no logic of
 * its own; other services read and write its properties directly. Defaults apply only at
 * construction.
 */
using System;
using System.Collections.Generic;
using SkillReporter.Core.Models;
using SkillReporter.Core.Models.Enums;
using SkillReporter.Core.Models.Training;
using SkillReporter.Core.Infrastructure.Extensions;

namespace SkillReporter.Core.Services.Runtime
{
    public class RuntimeValuesService : IRuntimeValuesService
    {
        public bool IsSessionStarted { get; set; }
        public bool IsSessionFinished { get; set; }
        public UserData User { get; set; }
        public ConnectionDeviceType ConnectioneType { get; set; }
        public IEnumerable<string> ArrangedManikinId { get; set; }
        public SessionTimeType SessionTimeType { get; set; } = SessionTimeType.TwoMinutes;
        public TrainingView TrainingView { get; set; }
        public ResuscitationProtocolType ResuscitationProtocolType { get; set; }
        public bool IsSoundTurnedOn { get; set; } = true;
        /// <summary>
        /// Starts as an empty list, never null, so callers can append without checking.
        /// </summary>
        public List<TraningSessionDataModel> SessionsHistory { get; set; } = new List<TraningSessionDataModel>();
        /// <summary>
        /// Set once from the two-minute default and not tied to SessionTimeType, so changing
        /// SessionTimeType later leaves this duration unchanged unless it is set too.
        /// </summary>
        public TimeSpan RaceDuration { get; set; } = SessionTimeType.TwoMinutes.GetTime();
        public FeatureFlags FeatureFlags { get; } = new FeatureFlags();
    }
}
