using System.Linq;
using SkillReporter.Tests.Start;
using Xunit;

namespace SkillReporter.Tests.Aed
{
    /// <summary>The AED control screen on the phone, with a simulated AED trainer switched on near it.</summary>
    [Collection("Phone")]
    public class AedControlTests
    {
        [Fact]
        public void AScenarioChosenOnTheControlScreenIsTheScenarioTheTrainerAdvertises()
        {
            var screens = Phone.Run(null, Phone.SignIn.Concat(new[]
            {
                "add AED", "wait 1000", "tap AED Trainer", "tap Scenarios", "select 3", "wait 4500", "devices",
            }).ToArray());

            Assert.Contains("== (AedControlView)", screens[^5]);
            Assert.Contains("1 Selected", screens[^5]);
            Assert.Contains("[phone] AED (SIM-0001, AED): scenario 3,", screens[^1]);
        }
    }
}
