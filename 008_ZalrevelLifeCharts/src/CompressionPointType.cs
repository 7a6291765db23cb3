namespace Zalrevel.Life.Charts
{
	/// <summary>
	/// The role of a point within one compression; Undefined for the points in between.
	/// </summary>
	public enum CompressionPointType
	{
		Undefined,
		MaxCompressionPoint,
		MiddleUpPoint,
		MinCompressionPoint,
		MiddleDownPoint,
		RelaxationPoint,
	}
}
