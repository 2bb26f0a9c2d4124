namespace BatchPDFCommand.Core
{
	/// <summary>
	/// One file an actor works on.
	/// </summary>
	public class ActionItem
	{
		public string Source;
	}
}
