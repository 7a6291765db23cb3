namespace Zalrevel.Life.Charts.DataClasses
{
	/// <summary>
	/// Set only in the constructor, with no checks, so negative margins are kept.
	/// </summary>
	public class ChartMargins
	{
		public ChartMargins(double left, double right, double top, double bottom)
		{
			Left = left;
			Right = right;
			Top = top;
			Bottom = bottom;
		}

		public double Left { get; }
		public double Right { get; }
		public double Top { get; }
		public double Bottom { get; }
	}
}
