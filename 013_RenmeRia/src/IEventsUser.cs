/*
 * Declares a single parameterless method, UnregisterEvents, for implementers to detach their
 * events.
 */
namespace RenmeRia
{
	public interface IEventsUser
	{
		void UnregisterEvents();
	}
}
