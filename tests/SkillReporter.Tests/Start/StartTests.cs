using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace SkillReporter.Tests.Start
{
    /// <summary>
    /// The phone host (stubs/AndroidHost, its own process: the app's statics are process-wide) starts the app
    /// from its MainLauncher activity, as a user runs it, with commands on its input.
    /// </summary>
    public class StartTests
    {
        [Fact]
        public void The_app_starts_on_the_Welcome_page_and_Sign_in_shows_the_sign_in_form()
        {
            var data = Directory.CreateTempSubdirectory("skillreporter-start").FullName;
            var start = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true };
            foreach (var argument in new[] { Path.Combine(AppContext.BaseDirectory, "AndroidHost.dll"), "--data", data })
                start.ArgumentList.Add(argument);
            string output;
            using (var phone = Process.Start(start))
            {
                var reading = phone.StandardOutput.ReadToEndAsync();
                phone.StandardInput.WriteLine("tap Sign in");
                phone.StandardInput.Close();
                if (!phone.WaitForExit(60000))
                    phone.Kill(true);
                output = reading.GetAwaiter().GetResult();
                Assert.Equal(0, phone.ExitCode);
            }
            Directory.Delete(data, true);

            var screens = output.Split("> tap Sign in");
            Assert.Contains("== (WelcomePage)", screens[0]);
            Assert.Contains("== (SignInView)", screens[1]);
            Assert.Contains("entry 'e.g. jane@company.example'", screens[1]);
        }
    }
}
