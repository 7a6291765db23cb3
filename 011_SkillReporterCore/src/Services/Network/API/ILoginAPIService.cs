/*
 * Declares, as Refit request definitions, the HTTP calls for signing in, checking a login ID and
 * registering an account. Refit fills each URL placeholder such as {apiKey} from the parameter of
 * the same name and returns the raw response body as a string. Most calls carry the API key in the
 * query string, and the registration calls also share a registration token parameter.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Refit;

namespace SkillReporter.Core.Services.Network.API
{
	public interface ILoginAPIService
	{
		[Post("/accounts.login?apiKey={apiKey}&loginID={loginID}")]
		Task<string> SignIn(string apiKey, string loginID, [Body(BodySerializationMethod.UrlEncoded)] Dictionary<string, string> passwordForm, CancellationToken cancellationToken);

		[Post("/accounts.isAvailableLoginID?apiKey={apiKey}&loginID={email}")]
		Task<string> IsEmailAvailable(string apiKey, string email);

		[Get("/accounts.initRegistration?apiKey={apiKey}")]
		Task<string> StartRegistration(string apiKey);

		[Post("/accounts.register?apiKey={apiKey}&regToken={registrationToken}&email={email}&finalizeRegistration={finalizeRegistration}&lang={language}&profile={profile}")]
		Task<string> RegisterUser(string apiKey, string registrationToken, string email, [Body(BodySerializationMethod.UrlEncoded)] Dictionary<string, string> passwordForm, bool finalizeRegistration,
			string language, string profile);

		[Get("/accounts.otp.sendCode?apiKey={apiKey}&regToken={registrationToken}&email={email}&lang={language}")]
		Task<string> RequestOTPCode(string apiKey, string registrationToken, string email, string language);

		[Post("/accounts.otp.update?apiKey={apiKey}&UID={uid}&vToken={token}&secret={secret}&userKey={userKey}&code={code}")]
		Task<string> VerifyOTPCode(string apiKey, string uid, string token, string secret, string userKey, string code);

		[Get("/accounts.finalizeRegistration?apiKey={apiKey}&regToken={registrationToken}&secret={secret}&userKey={userKey}")]
		Task<string> FinalizeRegistration(string registrationToken, string apiKey, string secret, string userKey);

		[Get("/accounts.identifiers.find?apiKey={apiKey}&identifierSchema={identifierSchema}&id={id}&secret={secret}&userKey={userKey}")]
		Task<string> GetAccountIdentifiers(string apiKey, string identifierSchema, string id, string secret, string userKey);
	}
}
