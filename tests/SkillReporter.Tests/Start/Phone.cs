using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using SkillReporter.Tests.BackEnd;
using Xunit;

namespace SkillReporter.Tests.Start
{
    /// <summary>
    /// The phone host (stubs/AndroidHost, its own process: the app's statics are process-wide) run as a user runs it,
    /// with commands on its input. Tests through the host share the "Phone" collection and its back-end.
    /// </summary>
    public static class Phone
    {
        /// <summary>Signs the free account of <see cref="PhoneBackEnd"/> in from the Welcome page of a fresh phone, up to the main screen.</summary>
        public static readonly string[] SignIn =
        {
            "tap Sign in", $"type e.g. jane@company.example {PhoneBackEnd.FreeEmail}", "tap Next",
            $"type Password {ApiServerFixture.Password}", "tap Sign in", "tap Continue",
        };

        /// <summary>
        /// Runs the commands on the phone with app data in <paramref name="data"/> (a new folder when null, removed afterwards);
        /// returns the first screen, then what the host printed after each command.
        /// </summary>
        public static string[] Run(string data, params string[] commands)
        {
            var folder = data ?? Directory.CreateTempSubdirectory("skillreporter-phone").FullName;
            var start = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true };
            foreach (var argument in new[] { Path.Combine(AppContext.BaseDirectory, "AndroidHost.dll"), "--data", folder })
                start.ArgumentList.Add(argument);
            string output;
            using (var phone = Process.Start(start))
            {
                var reading = phone.StandardOutput.ReadToEndAsync();
                foreach (var command in commands)
                    phone.StandardInput.WriteLine(command);
                phone.StandardInput.Close();
                if (!phone.WaitForExit(180000))
                    phone.Kill(true);
                output = reading.GetAwaiter().GetResult();
                Assert.Equal(0, phone.ExitCode);
            }
            if (data == null)
                Directory.Delete(folder, true);
            return commands.Aggregate(new[] { output }, (screens, command) =>
            {
                var parts = screens[^1].Split("> " + command + "\n", 2);
                Assert.True(parts.Length == 2, $"no screen after '{command}':\n{output}");
                return screens[..^1].Concat(parts).ToArray();
            });
        }
    }

    /// <summary>The back-end stand-in where the app's settings look for it (127.0.0.1:5080), holding one verified free account.</summary>
    public sealed class PhoneBackEnd : ApiServerFixture
    {
        public const string FreeEmail = "fran.free@example.test";

        public PhoneBackEnd() : base(5080, FreeEmail, "free")
        {
        }
    }

    [CollectionDefinition("Phone")]
    public class PhoneCollection : ICollectionFixture<PhoneBackEnd>
    {
    }
}
