/*
 * A LifeChartPoint extended with a CompressionPointType that callers set, and keyed by Position
 * like the others.
 */
using Zalrevel.Life.Charts.Abstractions;
using Xamarin.Forms;

namespace Zalrevel.Life.Charts
{
	public class LifeCompressionPoint : LifeChartPoint, ILifeCompressionPoint
	{
		public CompressionPointType PointType { get; set; }
	}
}
