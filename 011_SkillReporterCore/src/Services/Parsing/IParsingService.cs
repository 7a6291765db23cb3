/*
 * Declares exporters that render training sessions as strings. CSV and XLSX accept any number of
 * sessions through params arrays, while PDF, XML and SSJ each take one session.
 */
using System.Threading.Tasks;
using SkillReporter.Core.Models.Training;

namespace SkillReporter.Core.Services.Parsing
{
	public interface IParsingService
	{
		Task<string> ToCsvAsync(params TraningSessionDataModel[] dataModels);

		Task<string> ToXlsxAsync(params TraningSessionDataModel[] dataModels);

		Task<string> ToPdfAsync(TraningSessionDataModel session);

		Task<string> ToXmlAsync(TraningSessionDataModel session);

		Task<string> ToSsjAsync(TraningSessionDataModel session);
	}
}
