/*
 * Runs an action while holding a Monitor lock acquired with a timeout, and throws TimeoutException
 * when the lock cannot be taken in time.
 */
using System;
using System.Threading;

namespace Utilities
{
	public class MutexLock : IMutexLock
	{
		public static readonly TimeSpan DefaultTimeout = TimeSpan.FromMinutes(1.0);

		/// <summary>
		/// Static, so every MutexLock instance shares one monitor whatever its name; the name is
		/// used only in the timeout message.
		/// </summary>
		private static readonly object _lockObject = new object();

		private readonly string _name;
		private readonly TimeSpan _timeout;

		public string Name { get { return _name; } }
		public TimeSpan Timeout { get { return _timeout; } }

		public MutexLock(string name)
			: this(name, DefaultTimeout)
		{
		}

		public MutexLock(string name, TimeSpan timeout)
		{
			_name = name;
			_timeout = timeout;
		}

		public void ExecuteCodeUsingLock(Action code)
		{
			// Monitor is reentrant, so a thread already holding the lock enters again at once when
			// calls nest.
			bool lockWasAcquired = Monitor.TryEnter(_lockObject, _timeout);

			if (!lockWasAcquired)
			{
				throw new TimeoutException("Failed to acquire lock within given time period." +
					Environment.NewLine + "Lock name: " + _name);
			}

			try
			{
				code.Invoke();
			}
			finally
			{
				// Releases the monitor even when the action throws; the action's exception still
				// propagates to the caller.
				Monitor.Exit(_lockObject);
			}
		}
	}
}
