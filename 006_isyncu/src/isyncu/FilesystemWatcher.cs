/*
 * Declares an empty class with only a parameterless constructor and no state.
 */
using FenneRo;

namespace isyncu
{
	public class FilesystemWatcher
	{
		public FilesystemWatcher ()
		{
		}
	}
}
