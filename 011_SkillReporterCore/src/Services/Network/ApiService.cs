/*
 * Wraps the app's remote calls: signing in, with a fallback to the login service, and claiming a
 * license seat for this device; checking the license; signing out; registration with one-time-code
 * checks; password recovery; the clock and update checks; app download; and impersonation links.
 * Most methods build a fresh Refit client for the base address they need, and each address comes
 * from the environment configuration, with a built-in default when that value is null.
 * AuthorizeAsync stores the bearer token in secure storage. ValidateLicenseAsync, SignOutAsync and
 * GetImpersonateServiceURLAsync read the token back from there, and SignOutAsync removes it.
 * VerifyOTPCodeAsync takes the verification token that RequestOTPCodeAsync returns.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;
using Refit;
using SkillReporter.Core.Infrastructure;
using SkillReporter.Core.Infrastructure.Extensions;
using SkillReporter.Core.Infrastructure.JsonConverters;
using SkillReporter.Core.Models;
using SkillReporter.Core.Models.Enums;
using SkillReporter.Core.Models.REST;
using SkillReporter.Core.Services.Analytics;
using SkillReporter.Core.Services.ApplicationServices.PhoneAction;
using SkillReporter.Core.Services.Database;
using SkillReporter.Core.Services.EnvironmentConfiguration;
using SkillReporter.Core.Services.Network.API;
using SkillReporter.Core.Services.Runtime;
using SkillReporter.Core.Services.Secure;
using SkillReporter.Core.Services.Settings;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Handlers;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;
using DeviceInfo = Xamarin.Essentials.DeviceInfo;

namespace SkillReporter.Core.Services.Network
{
    /// <summary>
    /// Holds no state of its own beyond the injected services, so every call goes through secure
    /// storage, runtime values or the database for anything it shares with other calls.
    /// </summary>
    public class ApiService : IApiService
    {
        /// <summary>
        /// IsFree is set only when both the plan id and the tier id of the organization service
        /// equal these two constants.
        /// </summary>
        private const string FreePlanId = "8830ac3d-0957-45c9-ae78-08d98310b4f6";
        private const string FreeTierId = "8c69b3ec-b13f-4cd5-b62a-06ab0112c01a";
        /// <summary>
        /// Each base address is read from the configuration on every access, so a changed
        /// configuration takes effect on the next call, and the literal is used only while the
        /// configured value is null.
        /// </summary>
        private string ConnectBaseApi => configurationService.Configuration.ConnectBaseApi ?? "https://connect-api.example";
        private string LoginBaseApi => configurationService.Configuration.LoginBaseApi ?? "https://accounts.eu1.gigya.com";
        private const string LoginApiKey = "<LOGIN_API_KEY>";
        private const string UserKey = "<USER_KEY>";
        private const string LoginSecret = "<LOGIN_SECRET>";
        /// <summary>
        /// Picks this app's entry out of the organization's services, compared case-insensitively,
        /// and is also sent as both origin and target when an impersonation is requested.
        /// </summary>
        private const string ServiceId = "298E8E3E-469C-40C3-808A-8995BB682C72";
        /// <summary>
        /// Key of the stored "Bearer ..." string: AuthorizeAsync writes it, several methods read
        /// it, and SignOutAsync removes it.
        /// </summary>
        private const string AuthenticationTokenKey = "AuthenticationToken";
        private string ApplicationVersionCheckBaseApi => configurationService.Configuration.ApplicationVersionCheckBaseApi ?? "https://skillreporterrelease.example/software/release/update.json";
        private string ApplicationVersionCheckBaseApiPRIVIVIK => configurationService.Configuration.ApplicationVersionCheckBaseApiPRIVIVIK ?? "https://skillreporterrelease.example/software/develop_privivik/update.json";
        private string WorldClockApi => configurationService.Configuration.WorldClockApi ?? "https://worldclockapi.com/api/json/utc/now";
        private readonly ISettingService settingService;
        private readonly IRuntimeValuesService runtimeValues;
        private readonly IDatabaseService databaseService;
        private readonly IPhoneActionService phoneActionServce;
        private readonly IEnvironmentConfigurationService configurationService;
        private readonly ISecureService secureService;

        /// <summary>
        /// Only stores the dependencies; no call is made until a method runs.
        /// </summary>
        public ApiService(ISettingService settingService, IPhoneActionService phoneActionServce, IEnvironmentConfigurationService configurationService, IDatabaseService databaseService, IRuntimeValuesService runtimeValuesService, ISecureService secureService)
        {
            this.settingService = settingService;
            this.phoneActionServce = phoneActionServce;
            this.configurationService = configurationService;
            this.databaseService = databaseService;
            runtimeValues = runtimeValuesService;
            this.secureService = secureService;
        }

        /// <summary>
        /// Returns Forbidden, NotVerified or Success, and the result carries UserData for the last
        /// two. It returns null when any error other than cancellation is thrown, so callers must
        /// treat null as a failed attempt rather than a refusal.
        /// </summary>
        public async Task<AuthorizationResponse> AuthorizeAsync(string email, string password, CancellationToken cancellationToken)
        {

            try
            {
                // An empty email or password never reaches the network.
                if (string.IsNullOrEmpty(email) || string.IsNullOrEmpty(password))
                {
                    return new AuthorizationResponse(AuthorizationState.Forbidden);
                }
               
                // Replaces the process-wide JsonConvert defaults, so every later JsonConvert call,
                // in this class and elsewhere, uses camel-case property names and writes enums as
                // strings.
                JsonConvert.DefaultSettings = () => new JsonSerializerSettings { ContractResolver = new CamelCasePropertyNamesContractResolver(), Converters = { new StringEnumConverter() } };

                var loginService = RestService.For<ILoginAPIService>(LoginBaseApi);

                var zalrevelConnectAPI = RestService.For<IZalrevelConnectAPI>(ConnectBaseApi);

                // The password goes in the form body, never in a URL that logs and caches may keep.
                var passwordForm = new Dictionary<string, string> { ["password"] = password };
                // Asks the connect API for a JWT with int.MaxValue as its third argument. A
                // non-200 status or an empty body sends the flow to the login service below
                // instead.
                var jwtResponse = await zalrevelConnectAPI.GetJWTToken(email, passwordForm, int.MaxValue, cancellationToken);
                if ((int)jwtResponse.StatusCode != 200 || string.IsNullOrEmpty(jwtResponse.Content))
                {
                    // The same credentials are tried against the login service. Status 200 or 206
                    // there means the account exists but has no connect token yet, so the caller
                    // gets NotVerified with the uid and name to finish verification; any other
                    // status means Forbidden.
                    var json = await loginService.SignIn(LoginApiKey, email, passwordForm, cancellationToken);
                    var signInResponse = JsonConvert.DeserializeObject<SignInResponse>(json);
                    if (signInResponse.StatusCode == 200 || signInResponse.StatusCode == 206)
                    {
                        var userData = new UserData
                        {
                            Id = signInResponse.UID,
                            FirstName = signInResponse.Profile?.FirstName,
                            LastName = signInResponse.Profile?.LastName
                        };

                        return new AuthorizationResponse(AuthorizationState.NotVerified) { UserData = userData };
                    }

                    return new AuthorizationResponse(AuthorizationState.Forbidden);
                }

                // The token is stored with its "Bearer " prefix, and that exact string is passed
                // as the authorization value on every later call.
                var accessToken = $"Bearer {jwtResponse.Content}";

                await secureService.SetAsync(AuthenticationTokenKey, accessToken);

                
                var userInfoJson = await zalrevelConnectAPI.GetUserInfo(accessToken, cancellationToken);
                var userInfo = JsonConvert.DeserializeObject<UserInfoResponse>(userInfoJson);

                // A user whose current organization has no service matching ServiceId keeps
                // organizationServiceModel null and skips all seat handling below.
                var service = userInfo.CurrentOrganization?.Services?.FirstOrDefault(o => o.ServiceId.Equals(ServiceId, StringComparison.OrdinalIgnoreCase));

                OrganizationServiceModel organizationServiceModel = null;

                if (service != null)
                {
                    var orgServiceResponse = await zalrevelConnectAPI.GetOrganizationService(service.Id, accessToken, cancellationToken);

                    organizationServiceModel = JsonConvert.DeserializeObject<OrganizationServiceModel>(orgServiceResponse);
                    // Both ids must match for IsFree to be true; for example, the free plan with
                    // any other tier gives false.
                    organizationServiceModel.IsFree = organizationServiceModel.Plan.Id == FreePlanId && organizationServiceModel.Tier.Id == FreeTierId;
                }

                var user = new UserData
                {
                    FirstName = userInfo.FirstName,
                    LastName = userInfo.LastName,
                    Email = userInfo.Email,
                    Id = userInfo.IdentityId,
                    Services = userInfo.Services,
                    OrganizationService = organizationServiceModel
                };

                // && binds tighter than ||, so this returns Success with no seat when there is no
                // organization service, or when the user has no services and the plan is not free.
                // Otherwise the code goes on to check or claim a seat.
                if (organizationServiceModel == null || !user.Services.Any() && !user.OrganizationService.IsFree)
                {
                    return new AuthorizationResponse(AuthorizationState.Success) { UserData = user };
                }

                // The license client is given the Newtonsoft serializer explicitly, so request
                // bodies such as CreateSessionModel are written with the JSON defaults set above.
                var licenseAPIService = RestService.For<ILicenseAPIService>(ConnectBaseApi, new RefitSettings(new NewtonsoftJsonContentSerializer()));
                var response = await licenseAPIService.GetSession(organizationServiceModel.Id, accessToken, cancellationToken);

                var deviceId = phoneActionServce.GetDeviceId();

                var sessions = JsonConvert.DeserializeObject<IEnumerable<GetSessionModel>>(response.Content);
                // A seat counts as already held only when one session matches all three values:
                // this identity, this device id and this subscription. The same user on another
                // device does not match and falls through to create a new session.
                if (response.IsSuccessStatusCode && sessions != null && sessions.Any(u => u.IdentityId == user.Id && u.DeviceId == deviceId && u.SubscriptionId == user.OrganizationService.Id))
                {
                    user.HasValidSeat = true;
                }
                else
                {
                    // Claims a seat for this device. A failed claim still returns Success, but
                    // HasValidSeat stays false, which tells the caller that no license seat was
                    // granted.
                    var sessionResponse = await licenseAPIService.CreateSession(new CreateSessionModel { SubscriptionId = organizationServiceModel.Id, DeviceId = deviceId, DeviceInfo = DeviceInfo.Name, IdentityId = userInfo.IdentityId }, accessToken, cancellationToken);

                    if (sessionResponse.IsSuccessStatusCode)
                    {
                        user.HasValidSeat = true;
                    }
                }

                return new AuthorizationResponse(AuthorizationState.Success) { UserData = user };
            }
            catch (OperationCanceledException)
            {
                // Cancellation is rethrown, not reported, so a cancelled sign-in reaches the
                // caller as an exception instead of a null result.
                throw;
            }
            catch (Exception ex)
            {
                CrashAnalyticsService.Instance.TrackError(ex);
                return null;
            }
        }

        /// <summary>
        /// Fails through the returned task rather than by throwing, so a caller sees the
        /// ArgumentNullException only when it awaits.
        /// </summary>
        public Task SendRecoveryLinkAsync(string email)
        {
            if(string.IsNullOrEmpty(email))
            {
                return Task.FromException(new ArgumentNullException(nameof(email)));
            }

            var zalrevelConnectAPI = RestService.For<IZalrevelConnectAPI>(ConnectBaseApi);

            return zalrevelConnectAPI.SendRecoveryLink(email, UserKey);
        }

        /// <summary>
        /// Reads the token saved by AuthorizeAsync. The result is true only when the service is
        /// active and valid, the user has at least one service, and the expiration date of the
        /// OrganizationService on the passed-in user lies after the local time now. Any exception
        /// gives false.
        /// </summary>
        public async Task<bool> ValidateLicenseAsync(UserData user, CancellationToken cancellationToken)
        {
            try
            {
                var zalrevelConnectAPI = RestService.For<IZalrevelConnectAPI>(ConnectBaseApi);

                var accessToken = await secureService.GetAsync(AuthenticationTokenKey);

                var userInfoJson = await zalrevelConnectAPI.GetUserInfo(accessToken, cancellationToken);

                var userInfo = JsonConvert.DeserializeObject<UserInfoResponse>(userInfoJson);

                var service = userInfo.CurrentOrganization?.Services?.FirstOrDefault(o => o.ServiceId.Equals(ServiceId, StringComparison.OrdinalIgnoreCase));

                // An organization without this app's service means no license at all, so no
                // further request is made.
                if (service == null)
                {
                    return false;
                }

                var orgService = await zalrevelConnectAPI.GetOrganizationService(service.Id, UserKey, cancellationToken);

                var organizationServiceModel = JsonConvert.DeserializeObject<OrganizationServiceModel>(orgService);

                // The expiration date comes from the user object the caller passed in, not from
                // the freshly fetched organizationServiceModel. The fetched model supplies only
                // IsActive and IsValid.
                return organizationServiceModel.IsActive && organizationServiceModel.IsValid && userInfo.Services != null && userInfo.Services.Any() && DateTime.Compare(user.OrganizationService.ExpirationDate.Value, DateTime.Now) > 0;
            }
            catch (Exception ex)
            {
                CrashAnalyticsService.Instance.TrackError(ex);
                return false;
            }
        }

        /// <summary>
        /// Clears the stored user first, then reads the ids it needs from runtime values and the
        /// token from secure storage before those are cleared at the end. Reordering these steps
        /// would send nulls to DeleteSession.
        /// </summary>
        public async Task SignOutAsync()
        {
            await databaseService.UpdateUser(null);

            var _ = RestService.For<ILoginAPIService>(LoginBaseApi);
            var licenseAPIService = RestService.For<ILicenseAPIService>(ConnectBaseApi);

            var organization = runtimeValues.User?.OrganizationService?.Id;
            var userAccount = runtimeValues.User?.Id;
            var deviceId = phoneActionServce.GetDeviceId();

            var accessToken = await secureService.GetAsync(AuthenticationTokenKey);

            // The session delete is started but not awaited, so sign-out finishes locally even
            // when the server call is slow or fails.
            licenseAPIService.DeleteSession(organization, userAccount, deviceId, accessToken).Forget();
            licenseAPIService = null;
            organization = null;
            userAccount = null;
            deviceId = null;

            // Removes the token, the in-memory user and the analytics user id, so later calls that
            // read the token get no value until the next sign-in.
            secureService.Remove(AuthenticationTokenKey);
            runtimeValues.User = null;
            AnalyticProvider.UserId = null;
        }

        /// <summary>
        /// Returns null on a non-success status. Network and parse errors are not caught here and
        /// reach the caller.
        /// </summary>
        public async Task<DateTime?> GetUtcCurrentTimeAsync()
        {
            using (var client = new HttpClient())
            {
                var response = await client.GetAsync(WorldClockApi);
                if (!response.IsSuccessStatusCode)
                {
                    return null;
                }

                var json = await response.Content.ReadAsStringAsync();
                var timeModel = JsonConvert.DeserializeObject<TimeModel>(json);

                return timeModel.CurrentDateTime;
            }
        }

        public async Task<ApplicationVersion> GetNewApplicationVersionAsync()
        {
            // The IsPRIVIVIK configuration flag chooses between the two update feeds, and the
            // parameterless call is sent to whichever address was chosen.
            var zalrevelConnectAPI = RestService.For<IZalrevelConnectAPI>(configurationService.Configuration.IsPRIVIVIK ? ApplicationVersionCheckBaseApiPRIVIVIK : ApplicationVersionCheckBaseApi);
            var json = await zalrevelConnectAPI.GetOrganizationService().ConfigureAwait(false);

            var applicationVersionResponse = JsonConvert.DeserializeObject<ApplicationVersionRoot>(json);

            // The null-conditional gives null when the body deserialises to null, so no update
            // information and an empty feed look the same to the caller.
            return applicationVersionResponse?.Updates;
        }

        /// <summary>
        /// The whole download is buffered in memory as one byte array, while progress reports the
        /// received percentage as each chunk of the response arrives.
        /// </summary>
        public async Task<byte[]> LoadNewAppAsync(Uri uri, IProgress<int> progress)
        {
            var messageHandler = new ProgressMessageHandler(new HttpClientHandler());

            // The handler runs on the thread that receives the data, so the IProgress
            // implementation decides which thread the report reaches.
            messageHandler.HttpReceiveProgress += (sender, e) => progress.Report(e.ProgressPercentage);

            using (var client = new HttpClient(messageHandler))                
            {
                return await client.GetByteArrayAsync(uri).ConfigureAwait(false);
            }
        }

        public async Task<string> GetImpersonateServiceURLAsync(UserData user)
        {

            var zalrevelConnectAPI = RestService.For<IZalrevelConnectAPI>(ConnectBaseApi);

            // The signed-in user asks to impersonate their own id, and ServiceId is used for both
            // ends of the request.
            var requestModel = new ProUserRoot
            {
                ImpersonatedUserId = user.Id,
                RequestOwnerEmail = user.Email,
                OriginServiceId = ServiceId,
                TargetServiceId = ServiceId
            };

            var accessToken = await secureService.GetAsync(AuthenticationTokenKey);

            string response = await zalrevelConnectAPI.ImpersonateUser(requestModel, accessToken);
                                     
            var impersonateUserObj = JsonConvert.DeserializeObject<ImpersonateUserResponseModel>(response);

            if (impersonateUserObj?.ImpersonationService is null)
            {
                return null;
            }
            var impService = impersonateUserObj.ImpersonationService;
            return impService.ServiceUrl + impService.ImpersonationFullfilmentUrl + impersonateUserObj.Id;
        }

        /// <summary>
        /// Null when the login service could not answer.
        /// </summary>
        public async Task<bool?> IsEmailAvailableAsync(string email)
        {
            try
            {
                var loginService = RestService.For<ILoginAPIService>(LoginBaseApi);

                var json = await loginService.IsEmailAvailable(LoginApiKey, email);
                var response = JsonConvert.DeserializeObject<IsEmailAvailableResponse>(json);

                // IsAvailable is trusted only when ErrorCode is 0; any other code gives null, the
                // same as an exception would.
                return response.ErrorCode == 0 ? response.IsAvailable : (bool?)null;
            }
            catch (Exception ex)
            {
                CrashAnalyticsService.Instance.TrackError(ex);
                return null;
            }
        }

        /// <summary>
        /// Creates the login-service account, still to be verified with a one-time code. Null when
        /// no account was created.
        /// </summary>
        public async Task<RegistrationResponseModel> RegisterUserAsync(string email, string password, string firstName, string lastName)
        {
            try
            {
                var loginService = RestService.For<ILoginAPIService>(LoginBaseApi);

                // Registration takes two requests: the first obtains a registration token, which
                // the second must send with the account details.
                var startJson = await loginService.StartRegistration(LoginApiKey);
                var registrationToken = JsonConvert.DeserializeObject<StartRegistrationResponse>(startJson).RegistrationToken;

                // The profile travels as a JSON string built with the current JsonConvert
                // defaults, so its property names follow whatever settings AuthorizeAsync last
                // set.
                var profile = JsonConvert.SerializeObject(new RegistrationProfile { Email = email, FirstName = firstName, LastName = lastName });
                // The password goes in the form body, as in sign-in. The two-letter code of the UI
                // culture, for example "de" for German, is passed along with it.
                var json = await loginService.RegisterUser(LoginApiKey, registrationToken, email, new Dictionary<string, string> { ["password"] = password }, false, CultureInfo.CurrentUICulture.TwoLetterISOLanguageName, profile);
                var response = JsonConvert.DeserializeObject<RegistrationResponseModel>(json);

                // An empty UID means the service did not create an account, even when the response
                // parsed without error.
                return string.IsNullOrEmpty(response.UID) ? null : response;
            }
            catch (Exception ex)
            {
                CrashAnalyticsService.Instance.TrackError(ex);
                return null;
            }
        }

        /// <summary>
        /// Mails a one-time code to the address; returns the verification token the code is checked
        /// with, or null when no code was sent.
        /// </summary>
        public async Task<string> RequestOTPCodeAsync(string email, string registrationToken)
        {
            try
            {
                var loginService = RestService.For<ILoginAPIService>(LoginBaseApi);

                var json = await loginService.RequestOTPCode(LoginApiKey, registrationToken, email, CultureInfo.CurrentUICulture.TwoLetterISOLanguageName);

                // Returns whatever VToken the response holds, which may be null. Thrown errors
                // also give null.
                return JsonConvert.DeserializeObject<RequestOTPResponseModel>(json).VToken;
            }
            catch (Exception ex)
            {
                CrashAnalyticsService.Instance.TrackError(ex);
                return null;
            }
        }

        /// <summary>
        /// False when the code is refused, null when the login service could not answer.
        /// </summary>
        public async Task<bool?> VerifyOTPCodeAsync(string uid, string verificationToken, string code)
        {
            try
            {
                var loginService = RestService.For<ILoginAPIService>(LoginBaseApi);

                var json = await loginService.VerifyOTPCode(LoginApiKey, uid, verificationToken, LoginSecret, UserKey, code);

                // A response that parses but carries a non-zero ErrorCode gives false, while a
                // failed request or parse gives null, so callers can tell a wrong code apart from
                // a failed call.
                return JsonConvert.DeserializeObject<UpdateOTPResponseModel>(json).ErrorCode == 0;
            }
            catch (Exception ex)
            {
                CrashAnalyticsService.Instance.TrackError(ex);
                return null;
            }
        }

        /// <summary>
        /// Finalizes the registration started with the given token (none when a registration begun
        /// earlier is verified from sign-in) and creates the verified account's connect user.
        /// </summary>
        public async Task<bool> FinalizeRegistrationAsync(string registrationToken, NewZalrevelUserModel user)
        {
            try
            {
                // An empty token skips the login-service step entirely and goes straight to
                // creating the connect user.
                if (!string.IsNullOrEmpty(registrationToken))
                {
                    var loginService = RestService.For<ILoginAPIService>(LoginBaseApi);

                    var json = await loginService.FinalizeRegistration(registrationToken, LoginApiKey, LoginSecret, UserKey);
                    // A non-zero ErrorCode stops the method before the connect user is created, so
                    // no connect account exists for a registration that was not finalized.
                    if (JsonConvert.DeserializeObject<RegistrationResponseModel>(json).ErrorCode != 0)
                    {
                        return false;
                    }
                }

                var zalrevelConnectAPI = RestService.For<IZalrevelConnectAPI>(ConnectBaseApi);

                // Reaching this line without an exception counts as success; the response of
                // CreateConnectUser is not inspected.
                await zalrevelConnectAPI.CreateConnectUser(user, UserKey);

                return true;
            }
            catch (Exception ex)
            {
                CrashAnalyticsService.Instance.TrackError(ex);
                return false;
            }
        }
    }
}
