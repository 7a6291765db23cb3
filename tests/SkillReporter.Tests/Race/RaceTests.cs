using System.Linq;
using SkillReporter.Tests.Start;
using Xunit;

namespace SkillReporter.Tests.Race
{
    /// <summary>The CPR game in the phone host: two manikins race, the podium ranks them.</summary>
    [Collection("Phone")]
    public class RaceTests
    {
        [Fact]
        public void The_player_told_to_do_better_compressions_wins_the_podium()
        {
            // The sign-in steps come first. Ada compresses at depth 55 and rate 110, Bob at depth
            // 30 and rate 80, six times each.
            var screens = Phone.Run(null, Phone.SignIn.Concat(new[]
            {
                "add LittleAnneQcpr Ada", "add LittleAnneQcpr Bob", "tap CPR game",
                "tap Little Anne Ada", "tap Little Anne Bob", "wait 1500", "tap Continue", "wait 2000",
                "tap Start game", "wait 2000", "tap Start", "wait 3500",
                "compress Ada 55 110 6", "compress Bob 30 80 6", "tap Stop", "tap Yes",
            }).ToArray());

            // The indices count back from the last screen, so a longer sign-in does not move them.
            Assert.Contains("== (PlayersPage)", screens[^9]);
            Assert.Contains("[Audio] play", screens[^6]);
            // The podium popup's text. Ada ranks first with gold at 100%, and Bob takes silver.
            var podium = screens[^1].Split("-- popup (RaceDetailsDialog)")[1];
            Assert.Contains("[Audio] play", screens[^1].Split("== ")[0]);
            Assert.Contains("(image race_trophy_gold)\n1\n100%\n[Ada]", podium);
            Assert.Contains("(image race_trophy_silver)\n2\n", podium);
            Assert.Contains("[Bob]", podium);
        }
    }
}
