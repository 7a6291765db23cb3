using System.IO;
using System.Linq;
using SkillReporter.Tests.Start;
using Xunit;

namespace SkillReporter.Tests.Settings
{
    /// <summary>The settings screen in the phone host, as a user uses it.</summary>
    [Collection("Phone")]
    public class SettingsPhoneTests
    {
        [Fact]
        public void A_saved_guideline_survives_a_restart_and_sets_the_depth_limits_the_next_session_writes_to_the_manikin()
        {
            var data = Directory.CreateTempSubdirectory("skillreporter-settings").FullName;
            try
            {
                // The first run saves SRFAC. The second run is a restart on the same data
                // directory.
                Phone.Run(data, Phone.SignIn.Concat(new[] { "tap menu", "tap Settings", "tap SRFAC", "tap Save" }).ToArray());
                var screens = Phone.Run(data, "tap menu", "tap Settings", "tap menu", "tap Training", "add ResusciAnneQcpr",
                    "tap CPR", "tap ResusciAnneQcpr", "tap Continue", "devices");

                // screens[i] is the screen after the i-th command; 2 is after tap Settings.
                Assert.Contains("radio 'SRFAC': on", screens[2]);
                Assert.Contains("== (AutoTrainingPage)", screens[8]);
                // SRFAC's 40 mm adult lower depth, not the default 50, reaches the manikin; the
                // upper depth is 60 mm.
                Assert.Contains("connected, depth 40-60 mm", screens[9]);
            }
            finally
            {
                Directory.Delete(data, true);
            }
        }
    }
}
