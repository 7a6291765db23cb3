/*
 * A LifeChartPath that adds a settable IsCompression flag and inherits keying and visibility
 * logic.
 */
using Zalrevel.Life.Charts.Abstractions;
using Xamarin.Forms;

namespace Zalrevel.Life.Charts
{
	public class LifeCompressionPath : LifeChartPath, ILifeCompressionPath
	{
		public bool IsCompression { get; set; }
	}
}
