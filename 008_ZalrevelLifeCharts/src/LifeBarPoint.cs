/*
 * Adds no members to LifeChartPoint and only adds the ILifeBarPoint interface.
 */
using Zalrevel.Life.Charts.Abstractions;
using Xamarin.Forms;

namespace Zalrevel.Life.Charts
{
	public class LifeBarPoint : LifeChartPoint,ILifeBarPoint
	{
	}
}
