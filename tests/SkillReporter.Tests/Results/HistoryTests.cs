using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using SkillReporter.Tests.Start;
using Xunit;

namespace SkillReporter.Tests.Results
{
    /// <summary>The result history in the phone host, as a user finds a session run earlier.</summary>
    [Collection("Phone")]
    public class HistoryTests
    {
        [Fact]
        public void A_stored_session_opens_from_Results_with_its_score_and_its_PDF_export_writes_the_file()
        {
            // Each run gets its own data directory, deleted in the finally block, so no stored
            // session carries over into another test.
            var data = Directory.CreateTempSubdirectory("skillreporter-results").FullName;
            try
            {
                // The last screen is the one after Stop session, the only one that shows the total
                // score.
                var session = Phone.Run(data, Phone.SignIn.Concat(new[]
                {
                    "add LittleAnneQcpr", "tap CPR", "tap Little Anne LittleAnneQcpr", "wait 2000", "tap Continue", "tap Start session",
                    "wait 1000", "compress SIM-0001 55 110 4", "tap Stop session",
                }).ToArray())[^1];
                var score = Regex.Match(session, @"\n(\d+)%\nTotal score\n").Groups[1].Value;
                // The whole screen is the failure message, so a missing score shows what was on
                // screen instead.
                Assert.True(score.Length > 0, session);

                // This second run uses the same data directory, so the session must have been
                // stored and must outlast a restart. screens[0] is the opening screen and
                // screens[i] is the screen after the i-th command.
                var screens = Phone.Run(data, "tap menu", "tap Results", "tap Little Anne LittleAnneQcpr", "tap download", "tap Locate file");

                Assert.Contains("== (SessionHistoryPage)", screens[2]);
                Assert.Contains($"- (image uncheck)\n  Little Anne LittleAnneQcpr\n  30:2 CPR · ", screens[2]);
                Assert.Contains($"\n  {score}\n", screens[2]);
                // The free user is offered neither compare nor the table export; a result's export is the PDF alone.
                Assert.DoesNotContain("(image ic_compare)", screens[2]);
                Assert.DoesNotContain("dropdown:", screens[2] + screens[3]);
                Assert.Contains("== (SessionDetailsPage)", screens[3]);
                Assert.Contains($"\n{score}%\nTotal score\n", screens[3]);
                Assert.Contains("Export complete", screens[4]);
                var pdf = Regex.Match(screens[5], @"\[Share\] : (.+\.pdf) \(\d+ bytes\)").Groups[1].Value;
                // The exported PDF is written under the data directory's files folder.
                Assert.StartsWith(Path.Combine(data, "files"), pdf);
                Assert.Equal("%PDF", File.ReadAllText(pdf)[..4]);
            }
            finally
            {
                Directory.Delete(data, true);
            }
        }
    }
}
