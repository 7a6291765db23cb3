namespace Zalrevel.Life.Charts.Enums
{
	/// <summary>
	/// The part of a chart a style is given for.
	/// </summary>
	public enum ChartElement
	{
		Body,
	}
}
