/*
 * Declares a Refit client for license sessions under /api/v2/session, with create, get and delete
 * calls, each sending the caller's token as the Authorization header. Refit fills placeholders
 * such as {subscriptionId} from matching parameter names and returns ApiResponse, so callers
 * inspect the status instead of catching.
 */
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using SkillReporter.Core.Models.REST;
using Refit;

namespace SkillReporter.Core.Services.Network.API
{
	public interface ILicenseAPIService
	{
		[Post("/api/v2/session")]
		Task<ApiResponse<object>> CreateSession([Body]CreateSessionModel measurement, [Header("Authorization")] string token, CancellationToken cancellationToken);

		[Get("/api/v2/session/{subscriptionId}")]
		Task<ApiResponse<string>> GetSession(string subscriptionId, [Header("Authorization")] string token, CancellationToken cancellationToken);

		/// <summary>
		/// Unlike the other two calls, delete takes no CancellationToken.
		/// </summary>
		[Delete("/api/v2/session/{subscriptionId}/{identityId}/{deviceId}")]
		Task<ApiResponse<object>> DeleteSession(string subscriptionId, string identityId, string deviceId, [Header("Authorization")] string token);
	}
}
