using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using MvvmCross;
using Newtonsoft.Json;
using SkillReporter.Core.Services.EnvironmentConfiguration;
using Xamarin.Essentials;

namespace SkillReporter.Tests.BackEnd
{
    /// <summary>
    /// The built back-end stand-in (stubs/ApiServer) on a free 127.0.0.1 port with its own accounts file, holding
    /// one verified account with a paid organisation; stopped with the fixture.
    /// </summary>
    public class ApiServerFixture : IDisposable
    {
        public const string PaidEmail = "pat.paid@example.test";
        public const string Password = "violet-Harbour-42-lantern";

        private readonly Process server;
        private readonly List<string> output = new List<string>();
        private readonly string folder = Directory.CreateTempSubdirectory("apiserver-tests-").FullName;

        public ApiServerFixture() : this(0, PaidEmail, "paid")
        {
        }

        /// <summary>On the given port (0: a free one), holding one verified account of the given kind (free or paid).</summary>
        /// <remarks>
        /// A server a developer already runs on that port is used as it is (it must hold the account; nothing is printed).
        /// </remarks>
        protected ApiServerFixture(int port, string email, string kind)
        {
            var listener = new TcpListener(IPAddress.Loopback, port);
            try
            {
                listener.Start();
            }
            catch (SocketException) when (port != 0)
            {
                Address = $"http://127.0.0.1:{port}";
                return;
            }
            Address = $"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}";
            listener.Stop();

            var serverFolder = AppContext.BaseDirectory.Replace(Path.Combine("tests", "SkillReporter.Tests"), Path.Combine("stubs", "ApiServer"));
            // Through a shell that stops the server (and removes its folder) when the test process's end of its input
            // closes, so a crashed test run leaves no server behind.
            var start = new ProcessStartInfo("sh") { RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true };
            foreach (var argument in new[] { "-c", "dotnet \"$@\" & server=$!; cat > /dev/null; kill $server; wait $server; rm -rf \"$0\"", folder,
                         Path.Combine(serverFolder, "ApiServer.dll"), "--urls", Address, "--accounts", Path.Combine(folder, "accounts.json"),
                         "--add-user", email, Password, "Pat", "Paid", kind })
                start.ArgumentList.Add(argument);
            server = Process.Start(start);
            server.OutputDataReceived += (s, e) => { lock (output) output.Add(e.Data); };
            server.ErrorDataReceived += (s, e) => { lock (output) output.Add(e.Data); };
            server.BeginOutputReadLine();
            server.BeginErrorReadLine();

            using var client = new HttpClient();
            for (var waited = 0; ; waited += 100)
            {
                try
                {
                    client.GetStringAsync(Address + "/api/json/utc/now").GetAwaiter().GetResult();
                    return;
                }
                catch (HttpRequestException) when (waited < 20000 && !server.HasExited)
                {
                    Thread.Sleep(100);
                }
                catch
                {
                    Dispose();
                    throw;
                }
            }
        }

        public string Address { get; }

        /// <summary>Points the app's configuration (read from appsettings.json into its preferences) at this server.</summary>
        public void PointAppAtServer()
        {
            var configuration = Mvx.IoCProvider.Resolve<IEnvironmentConfigurationService>().Configuration;
            configuration.LoginBaseApi = configuration.ConnectBaseApi = Address;
            configuration.WorldClockApi = Address + "/api/json/utc/now";
            configuration.ApplicationVersionCheckBaseApi = configuration.ApplicationVersionCheckBaseApiPRIVIVIK = Address + "/update.json";
            Preferences.Set("Configuration", JsonConvert.SerializeObject(configuration));
        }

        /// <summary>The rest of the last line the server printed with this start (it prints its mails and refusals), or null.</summary>
        public string Printed(string prefix)
        {
            for (var waited = 0; waited < 5000; waited += 50)
            {
                lock (output)
                {
                    var line = output.LastOrDefault(l => l != null && l.StartsWith(prefix));
                    if (line != null)
                        return line.Substring(prefix.Length);
                }
                Thread.Sleep(50);
            }
            return null;
        }

        public void Dispose()
        {
            server?.Kill(true);
            server?.WaitForExit();
            server?.Dispose();
            Directory.Delete(folder, true);
        }
    }
}
