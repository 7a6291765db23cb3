/*
 * Declares the app's server calls: sign-in, password recovery, license validation, sign-out,
 * server UTC time, update checks and downloads, impersonation URL lookup, and a multi-step
 * registration. Registration is split into separate calls, with the caller holding the
 * registration token and passing it to both the OTP request and finalization.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using SkillReporter.Core.Models;
using SkillReporter.Core.Models.REST;

namespace SkillReporter.Core.Services.Network
{
	public interface IApiService
	{
		Task<AuthorizationResponse> AuthorizeAsync(string email, string password, CancellationToken cancellationToken);

		Task SendRecoveryLinkAsync(string email);

		Task<bool> ValidateLicenseAsync(UserData user, CancellationToken cancellationToken);

		Task SignOutAsync();

		/// <summary>
		/// The nullable result leaves the caller to handle a missing time.
		/// </summary>
		Task<DateTime?> GetUtcCurrentTimeAsync();

		Task<ApplicationVersion> GetNewApplicationVersionAsync();

		/// <summary>
		/// Returns the downloaded package as bytes and reports integer progress through the
		/// supplied IProgress.
		/// </summary>
		Task<byte[]> LoadNewAppAsync(Uri uri, IProgress<int> progress);

		Task<string> GetImpersonateServiceURLAsync(UserData user);

		/// <summary>
		/// The nullable bool lets the result be neither available nor taken.
		/// </summary>
		Task<bool?> IsEmailAvailableAsync(string email);

		Task<RegistrationResponseModel> RegisterUserAsync(string email, string password, string firstName, string lastName);

		Task<string> RequestOTPCodeAsync(string email, string registrationToken);

		Task<bool?> VerifyOTPCodeAsync(string uid, string verificationToken, string code);

		Task<bool> FinalizeRegistrationAsync(string registrationToken, NewZalrevelUserModel user);
	}
}
