// Stand-in for the app's web back-end: the login service (accounts.*), the connect API
// (/api/v2/user, /api/v2/utility, /api/v2/organizationservice), the licence API (/api/v2/session,
// which never has a seat free), the app-version document (update.json) and the world clock.
// Mails (one-time codes, reset links) are printed to the console instead.
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Json;
using System.Threading;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Json;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace ApiServer
{
    public class Program
    {
        public static void Main(string[] args)
        {
            // --add-user EMAIL PASSWORD FIRST LAST free|paid [Admin|User]: taken out before the host reads the rest.
            var addAt = Array.IndexOf(args, "--add-user");
            var addCount = addAt < 0 ? 0 : args.Length > addAt + 6 && !args[addAt + 6].StartsWith("--") ? 7 : 6;
            var addUser = args.Skip(addAt + 1).Take(addCount - 1).ToArray();
            args = args.Where((_, i) => addAt < 0 || i < addAt || i >= addAt + addCount).ToArray();

            var builder = WebApplication.CreateBuilder(args);
            builder.WebHost.UseUrls(builder.Configuration["urls"] ?? "http://127.0.0.1:5080");
            builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
            // Keys exactly as written in the anonymous objects below.
            builder.Services.Configure<JsonOptions>(o => o.SerializerOptions.PropertyNamingPolicy = null);

            var store = AccountStore.Load(builder.Configuration["accounts"]
                ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "SkillReporter.ApiServer", "accounts.json"));
            var appVersionFile = builder.Configuration["app-version"] ?? Path.Combine(AppContext.BaseDirectory, "update.json");
            Console.WriteLine($"[accounts] {Path.GetFullPath(store.Path)}");

            if (addCount > 0)
            {
                if (addUser.Length < 5)
                {
                    Console.Error.WriteLine("usage: --add-user EMAIL PASSWORD FIRST LAST free|paid [Admin|User]");
                    Environment.Exit(2);
                }
                if (store.Find(addUser[0]) != null)
                {
                    Console.WriteLine($"[accounts] {addUser[0]} already exists");
                }
                else
                {
                    store.Add(addUser[0], addUser[1], addUser[2], addUser[3], addUser[4] == "paid", addUser.Length > 5 ? addUser[5] : "Admin", true);
                    Console.WriteLine($"[accounts] added {addUser[0]} ({addUser[4]})");
                }
            }

            var app = builder.Build();
            var gate = new SemaphoreSlim(1);
            app.Use(async (context, next) =>
            {
                await gate.WaitAsync();
                try { await next(context); }
                finally { gate.Release(); }
            });

            MapLoginService(app, store);
            MapConnectApi(app, store);
            MapLicenseApi(app, store);

            app.MapGet("/update.json", () => Results.Text(File.ReadAllText(appVersionFile), "application/json"));
            app.MapGet("/api/json/utc/now", () => Results.Json(new { currentDateTime = DateTime.UtcNow }));

            app.Run();
        }

        private static string NewToken() => Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();

        // The login service answers HTTP 200 and puts its outcome in statusCode / errorCode.
        private static IResult Error(int statusCode, int errorCode, string message) =>
            Results.Json(new { statusCode, errorCode, statusReason = message, errorMessage = message, time = DateTime.UtcNow });

        private static object Profile(Account account) => new { email = account.Email, firstName = account.FirstName, lastName = account.LastName };

        private static void MapLoginService(WebApplication app, AccountStore store)
        {
            // The password comes in the form body, the other parameters in the query.
            app.MapPost("/accounts.login", async (HttpRequest request, string loginID) =>
            {
                var account = store.Find(loginID);
                if (!store.CheckPassword(account, (await request.ReadFormAsync())["password"]))
                {
                    return Error(403, 403042, "Invalid LoginID");
                }

                return account.Verified
                    ? Results.Json(new { statusCode = 200, errorCode = 0, UID = account.Id, profile = Profile(account), time = DateTime.UtcNow })
                    : Results.Json(new { statusCode = 206, errorCode = 206002, errorMessage = "Account Pending Verification", UID = account.Id, profile = Profile(account), regToken = account.RegToken, time = DateTime.UtcNow });
            });

            app.MapPost("/accounts.isAvailableLoginID", (string loginID) =>
                Results.Json(new { statusCode = 200, errorCode = 0, isAvailable = store.Find(loginID) == null, time = DateTime.UtcNow }));

            app.MapGet("/accounts.initRegistration", () =>
                Results.Json(new { statusCode = 200, errorCode = 0, regToken = NewToken(), time = DateTime.UtcNow }));

            // The account starts unverified in a free organisation of its own; the app then asks for its code (otp.sendCode).
            app.MapPost("/accounts.register", async (HttpRequest request, string regToken, string email, string profile) =>
            {
                string password = (await request.ReadFormAsync())["password"];
                if (string.IsNullOrEmpty(email) || string.IsNullOrEmpty(password))
                {
                    return Error(400, 400002, "Missing required parameter");
                }
                if (store.Find(email) != null)
                {
                    return Error(400, 400003, "Unique identifier exists");
                }

                var names = string.IsNullOrEmpty(profile) ? default : JsonDocument.Parse(profile).RootElement;
                string Name(string key) => names.ValueKind == JsonValueKind.Object && names.TryGetProperty(key, out var value) ? value.GetString() : null;
                var account = store.Add(email, password, Name("firstName"), Name("lastName"), false, "Admin", false);
                account.RegToken = regToken;
                return Results.Json(new
                {
                    statusCode = 206, errorCode = 206002, errorMessage = "Account Pending Verification", UID = account.Id,
                    profile = Profile(account), isActive = true, isRegistered = true, isVerified = false,
                    emails = new { verified = new string[0], unverified = new[] { email } }, regToken, time = DateTime.UtcNow
                });
            });

            app.MapGet("/accounts.otp.sendCode", (string email) =>
            {
                var account = store.Find(email);
                if (account == null)
                {
                    return Error(403, 403047, "No user with this email");
                }

                store.SendCode(account);
                return Results.Json(new { statusCode = 200, errorCode = 0, vToken = NewToken(), time = DateTime.UtcNow });
            });

            app.MapPost("/accounts.otp.update", (string UID, string code) =>
            {
                var account = store.FindById(UID);
                if (account == null || account.Code == null || account.Code != code)
                {
                    return Error(400, 400006, "Invalid code");
                }

                account.Verified = true;
                account.Code = null;
                store.Save();
                Console.WriteLine($"[otp] {account.Email} verified");
                return Results.Json(new { statusCode = 200, errorCode = 0, time = DateTime.UtcNow });
            });

            app.MapGet("/accounts.finalizeRegistration", (string regToken) =>
            {
                var account = store.Accounts.FirstOrDefault(a => a.RegToken != null && a.RegToken == regToken);
                if (account == null)
                {
                    return Error(400, 400006, "Invalid regToken");
                }

                return account.Verified
                    ? Results.Json(new { statusCode = 200, errorCode = 0, UID = account.Id, profile = Profile(account), isRegistered = true, isVerified = true, time = DateTime.UtcNow })
                    : Error(206, 206002, "Account Pending Verification");
            });

            app.MapGet("/accounts.identifiers.find", (string id) =>
            {
                var account = store.Find(id);
                return account == null
                    ? Error(403, 403047, "No user with this identifier")
                    : Results.Json(new { statusCode = 200, errorCode = 0, UID = account.Id, time = DateTime.UtcNow });
            });
        }

        private static void MapConnectApi(WebApplication app, AccountStore store)
        {
            // Only verified accounts get a token; the app then asks the login service why.
            app.MapPost("/api/v2/utility/getjwt", async (HttpRequest request, string username) =>
            {
                var account = store.Find(username);
                return store.CheckPassword(account, (await request.ReadFormAsync())["password"]) && account.Verified
                    ? Results.Text(store.IssueToken(account))
                    : Results.Unauthorized();
            });

            app.MapPost("/api/v2/utility/refreshjwt", (HttpRequest request) =>
            {
                var account = store.FindByToken(request.Headers.Authorization);
                return account == null ? Results.Unauthorized() : Results.Text(store.IssueToken(account));
            });

            app.MapGet("/api/v2/user/current", (HttpRequest request) =>
            {
                var account = store.FindByToken(request.Headers.Authorization);
                return account == null ? Results.Unauthorized() : Results.Json(store.UserInfo(account));
            });

            app.MapGet("/api/v2/organizationservice/{organizationId}/subscriptions/current", (string organizationId) =>
            {
                var organization = store.FindService(organizationId);
                return organization == null ? Results.NotFound() : Results.Json(store.OrganizationService(organization));
            });

            app.MapPost("/api/v2/user/resetpassword", (HttpRequest request, string email) =>
            {
                var account = store.Find(email);
                if (account == null)
                {
                    return Results.NotFound();
                }

                Console.WriteLine($"[reset] link mailed to {account.Email}: {request.Scheme}://{request.Host}/resetpassword?email={Uri.EscapeDataString(account.Email)}&token={NewToken()}");
                return Results.Ok();
            });

            // The connect user of a login-service account: its names are taken over.
            app.MapPost("/api/v2/user/", (JsonElement user) =>
            {
                string Get(string key) => user.EnumerateObject().FirstOrDefault(p => p.Name.Equals(key, StringComparison.OrdinalIgnoreCase)).Value is { ValueKind: JsonValueKind.String } v ? v.GetString() : null;
                var account = store.FindById(Get("uid")) ?? store.Find(Get("email"));
                if (account == null)
                {
                    return Results.NotFound();
                }

                account.FirstName = Get("firstName") ?? account.FirstName;
                account.LastName = Get("lastName") ?? account.LastName;
                store.Save();
                return Results.Json(store.UserInfo(account));
            });

            app.MapPost("/api/v2/user/find", (string query) =>
            {
                var account = store.Find(query);
                return account == null ? Results.NotFound() : Results.Json(store.UserInfo(account));
            });

            // The page that would let an administrator manage the organisation's subscription as this user.
            app.MapPost("/api/v2/user/impersonate/current", (HttpRequest request, JsonElement model) =>
            {
                var account = store.FindByToken(request.Headers.Authorization);
                if (account == null)
                {
                    return Results.Unauthorized();
                }

                var serviceUrl = $"{request.Scheme}://{request.Host}";
                return Results.Json(new
                {
                    id = NewToken(),
                    requestOwnerEmail = account.Email,
                    impersonatedUserId = account.Id,
                    originServiceId = AccountStore.AppServiceId,
                    targetServiceId = AccountStore.AppServiceId,
                    impersonationService = new { id = AccountStore.AppServiceId, serviceUrl, impersonationFullfilmentUrl = "/impersonate/" },
                    created = DateTime.UtcNow,
                    isValid = true
                });
            });
        }

        private static void MapLicenseApi(WebApplication app, AccountStore store)
        {
            // No seat is ever free, so no subscription holds a session.
            app.MapGet("/api/v2/session/{subscriptionId}", (string subscriptionId) =>
                store.FindService(subscriptionId) == null ? Results.NotFound() : Results.Json(new object[0]));

            app.MapPost("/api/v2/session", (JsonElement session) =>
            {
                Console.WriteLine($"[licence] seat refused, no seat free: {session}");
                return Results.Conflict(new { message = "No seat free" });
            });

            app.MapDelete("/api/v2/session/{subscriptionId}/{identityId}/{deviceId}", () => Results.NotFound());
        }
    }
}
