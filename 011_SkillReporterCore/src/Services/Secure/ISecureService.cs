/*
 * Declares a string key-value store with asynchronous reads and writes and a synchronous Remove.
 */
using System.Threading.Tasks;

namespace SkillReporter.Core.Services.Secure
{
	public interface ISecureService
	{
		Task<string> GetAsync(string key);

		Task SetAsync(string key, string value);

		void Remove(string key);
	}
}
