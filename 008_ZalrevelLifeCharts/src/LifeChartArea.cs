/*
 * An internal type with only an empty constructor and no state or behaviour.
 */
using Xamarin.Forms;
namespace Zalrevel.Life.Charts
{
	internal class LifeChartArea
	{
		public LifeChartArea()
		{

		}

	}
}
