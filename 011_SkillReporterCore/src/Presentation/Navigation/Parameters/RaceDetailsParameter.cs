/*
 * Passes the race players to the race details screen. NavigateRaceResultAsync hands over the
 * sequence it was given, as the same instance.
 */
using System.Collections.Generic;
using SkillReporter.Core.Models.Race;

namespace SkillReporter.Core.Presentation.Navigation.Parameters
{
    public class RaceDetailsParameter : IParameter
    {
        public IEnumerable<RacePlayer> Players { get; }

        public RaceDetailsParameter(IEnumerable<RacePlayer> players)
        {
            Players = players;
        }
    }
}
