namespace BatchPDFCommand.Core
{
	public static class StringExtensions
	{
		public static bool IsNullOrEmpty(this string value)
		{
			return string.IsNullOrEmpty(value);
		}

		/// <summary>
		/// The integer the whole text stands for, or null if it is not one.
		/// </summary>
		public static int? ParseInt(this string value)
		{
			int result;
			return int.TryParse(value, out result) ? result : (int?)null;
		}
	}
}
