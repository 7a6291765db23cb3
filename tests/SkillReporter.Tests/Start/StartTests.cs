using System;
using System.IO;
using Xunit;

namespace SkillReporter.Tests.Start
{
    /// <summary>
    /// The phone host starts the app from its MainLauncher activity, as a user runs it, with commands on its input
    /// (in the Forms tests' collection: the MvvmCross container and the Forms application are process-wide).
    /// </summary>
    [Collection("Forms")]
    public class StartTests
    {
        [Fact]
        public void The_app_starts_on_the_Welcome_page_and_Sign_in_shows_the_sign_in_form()
        {
            var data = Directory.CreateTempSubdirectory("skillreporter-start").FullName;
            var output = new StringWriter();
            var (input, console) = (Console.In, Console.Out);
            Console.SetIn(new StringReader("tap Sign in\n"));
            Console.SetOut(output);
            int exitCode;
            try
            {
                exitCode = AndroidHost.Program.Main(new[] { "--data", data });
            }
            finally
            {
                Console.SetIn(input);
                Console.SetOut(console);
                Directory.Delete(data, true);
            }

            var screens = output.ToString().Split("> tap Sign in");
            Assert.Equal(0, exitCode);
            Assert.Contains("== (WelcomePage)", screens[0]);
            Assert.Contains("== (SignInView)", screens[1]);
            Assert.Contains("entry 'e.g. jane@company.example'", screens[1]);
        }
    }
}
