namespace BatchPDFCommand.Core
{
	/// <summary>
	/// A length in points, iText's native unit (72 points to an inch).
	/// </summary>
	public struct Unit
	{
		private readonly double _points;

		public Unit(double points)
		{
			_points = points;
		}

		public static explicit operator float(Unit unit)
		{
			return (float)unit._points;
		}
	}
}
