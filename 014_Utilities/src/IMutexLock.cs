/*
 * A named lock with a timeout that runs an action while held.
 */
using System;

namespace Utilities
{
	public interface IMutexLock
	{
		string Name { get; }
		TimeSpan Timeout { get; }

		void ExecuteCodeUsingLock(Action code);
	}
}
