/*
 * Carries one SplitAt integer alongside the settings inherited from BaseOption.
 */
namespace BatchPDFCommand.Core
{
	public class SplitOption : BaseOption
	{
		public int SplitAt { get; set; }
	}
}
