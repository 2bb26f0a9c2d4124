/*
 * Carries one integer, Step, alongside the settings inherited from BaseOption.
 */
namespace BatchPDFCommand.Core
{
	public class BurstOption : BaseOption
	{	
		public int Step;
	}
}
