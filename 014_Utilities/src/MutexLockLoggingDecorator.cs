/*
 * Wraps another IMutexLock and writes a system log line before and after running an action through
 * it, exposing the wrapped lock's name and timeout as its own. Each line carries the current
 * managed thread ID and the lock name and goes to LogWriter.LogSystem, which drops it while system
 * logging is off.
 */
using System;
using System.Diagnostics;
using System.Text;
using System.Threading;

namespace Utilities
{
	public class MutexLockLoggingDecorator : IMutexLock
	{
		private readonly IMutexLock _wrappedLock;

		public string Name { get { return _wrappedLock.Name; } }
		public TimeSpan Timeout { get { return _wrappedLock.Timeout; } }


		public MutexLockLoggingDecorator(IMutexLock wrappedLock)
		{
			_wrappedLock = wrappedLock;
		}

		public void ExecuteCodeUsingLock(Action code)
		{
			TimeSpan timeout = _wrappedLock.Timeout;
			// A 90-second timeout logs "0 hour(s) 1 minute(s) 30 second(s)"; whole days in the
			// TimeSpan are not printed.
			LogMessage("Entering synchronization lock with timeout of " +
				timeout.Hours + " hour(s) " +
				timeout.Minutes + " minute(s) " +
				timeout.Seconds + " second(s)");

			try
			{
				_wrappedLock.ExecuteCodeUsingLock(code);
			}
            finally
            {
            }

			// Reached only when the wrapped call returns normally; if it throws, including a
			// TimeoutException from the lock, no exit line is written.
			LogMessage("Exited synchronization lock successfully");
		}

		private void LogMessage(string message)
		{
			string str = GetFullLogMessageBuilder(message).ToString();
			LogWriter.LogSystem(str);
		}

		private void LogMessage(string message, Exception exception)
		{
			string str = GetFullLogMessageBuilder(message, exception).ToString();
			LogWriter.LogSystem(str);
		}

		private StringBuilder GetFullLogMessageBuilder(string message)
		{
			var builder = new StringBuilder();
			builder.Append("Thread ID: ");
			builder.Append(Thread.CurrentThread.ManagedThreadId);
			builder.Append(", Lock name: ");
			builder.Append(Name);
			builder.Append(", Message: ");
			builder.Append(message);

			return builder;
		}

		private StringBuilder GetFullLogMessageBuilder(string message, Exception exception)
		{
			// Skips the three innermost frames and asks for file and line information where
			// symbols are available.
			var stackTrace = new StackTrace(3, true);
			StringBuilder builder = GetFullLogMessageBuilder(message);
			builder.AppendLine("Exception:");
			builder.AppendLine(exception.ToString());
			builder.AppendLine("Stack trace for lock entry code:");
			builder.Append(stackTrace);

			return builder;
		}
	}
}
