/*
 * Declares Refit calls to a user and organization REST service. Some calls authenticate with a
 * token in the Authorization header and others with an API key in an X-API-KEY header, and each
 * call takes these as arguments. Most calls return the raw response body as a string, which
 * callers must parse.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using SkillReporter.Core.Models.REST;
using Refit;

namespace SkillReporter.Core.Services.Network.API
{
	public interface IZalrevelConnectAPI
	{
		[Get("/api/v2/user/current")]
		Task<string> GetUserInfo([Header("Authorization")] string token, CancellationToken cancellationToken);

		[Post("/api/v2/utility/getjwt?username={username}&expiration={expiration}")]
		Task<ApiResponse<string>> GetJWTToken(string username, [Body(BodySerializationMethod.UrlEncoded)] Dictionary<string, string> passwordForm, int expiration, CancellationToken cancellationToken);

		[Post("/api/v2/utility/refreshjwt")]
		Task<string> RefreshJWTToken([Header("Authorization")] string token, CancellationToken cancellationToken);

		[Get("/api/v2/organizationservice/{organizationId}/subscriptions/current")]
		Task<string> GetOrganizationService(string organizationId, [Header("Authorization")]string token, CancellationToken cancellationToken);

		[Get("")]
		Task<string> GetOrganizationService();

		[Post("/api/v2/user/resetpassword?email={email}")]
		Task SendRecoveryLink(string email, [Header("X-API-KEY")] string connectApiKey);
        
		[Post("/api/v2/user/")]
		Task<string> CreateConnectUser([Body] NewZalrevelUserModel user, [Header("X-API-KEY")] string connectApiKey);
        
		[Post("/api/v2/user/find?query={email}")]
		Task<string> FingConnectUser(string email, [Header("X-API-KEY")] string connectApiKey);

		[Post("/api/v2/user/impersonate/current")]
		Task<string> ImpersonateUser([Body] ProUserRoot model, [Header("Authorization")] string token);
	}
}
