/*
 * Carries the players and the resuscitation protocol into race training. Both are read-only after
 * construction.
 */
using System.Collections.Generic;
using SkillReporter.Core.Models.Enums;
using SkillReporter.Core.Models.Race;

namespace SkillReporter.Core.Presentation.Navigation.Parameters
{
    public class RaceTrainingParameter : IParameter
    {
        public IEnumerable<RacePlayer> Players { get; }

        public ResuscitationProtocolType ResuscitationProtocolType { get; }

        /// <summary>
        /// players is stored as the same IEnumerable instance, so a lazy sequence is enumerated
        /// only when the receiver reads it.
        /// </summary>
        public RaceTrainingParameter(IEnumerable<RacePlayer> players, ResuscitationProtocolType resuscitationProtocolType)
        {
            Players = players;
            ResuscitationProtocolType = resuscitationProtocolType;
        }
    }
}
