using System.IO;
using System.Linq;
using SkillReporter.Tests.Start;
using Xunit;

namespace SkillReporter.Tests.Session
{
    /// <summary>A CPR session on a simulated manikin in the phone host, as a signed-in user runs it.</summary>
    [Collection("Phone")]
    public class SessionTests
    {
        /// <summary>
        /// Four compressions in range and four too shallow (score 80: 40 % of the shallow half off), stopped by hand:
        /// the result page shows their score and count, and after a restart the history holds the session.
        /// </summary>
        [Fact]
        public void A_session_ends_with_a_stored_result_of_its_compressions_score_and_count()
        {
            var data = Directory.CreateTempSubdirectory("skillreporter-session").FullName;
            try
            {
                var result = Phone.Run(data, Phone.SignIn.Concat(new[]
                {
                    "add LittleAnneQcpr", "tap CPR", "tap Little Anne LittleAnneQcpr", "wait 2000", "tap Continue", "tap Start session", "wait 1000",
                    "compress SIM-0001 55 110 4", "compress SIM-0001 35 110 4", "tap Stop session",
                }).ToArray())[^1];
                var history = Phone.Run(data, "tap menu", "tap Results")[^1];

                Assert.Contains("== (SessionDetailsPage)", result);
                Assert.Contains("80%\nTotal score", result);
                Assert.Contains("8   Total compressions", result);
                Assert.Contains("== (SessionHistoryPage)", history);
                Assert.Matches(@"- \(image uncheck\)\n  Little Anne LittleAnneQcpr\n  .*\n  80\n", history);
            }
            finally
            {
                Directory.Delete(data, true);
            }
        }
    }
}
