namespace BatchPDFCommand.Core
{
	/// <summary>
	/// A work item whose result is written to its own destination file.
	/// </summary>
	public class DestinationItem : ActionItem
	{
		public string Destination;
	}
}
