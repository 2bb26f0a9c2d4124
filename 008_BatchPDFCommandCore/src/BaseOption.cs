/*
 * Options common to every actor; parallel running is allowed unless a caller sets CanBeParallel to
 * false.
 */
namespace BatchPDFCommand.Core
{
	public class BaseOption
    {
        public BaseOption()
        {
            CanBeParallel = true;
        }

        public bool CanBeParallel
        {
            get;
            set;
        }
    }
}
